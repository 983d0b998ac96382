using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ReaderStandIn;
using Xunit;

namespace BraneRio.Tests
{
    /// <summary>
    /// A pty joined by socat to the stand-in's command port stands in for the serial line; the
    /// test run preloads stubs/bin/libptymodem.so so that Mono's SerialPort opens it.
    /// </summary>
    public class SerialLineTests : IDisposable
    {
        private readonly ReaderDevice device = new ReaderDevice();
        private readonly string path = Path.Combine(Path.GetTempPath(), "branerio-tty-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly SReader reader;

        public SerialLineTests()
        {
            // The only tag sits on antenna 1, which the inventory below reads.
            device.Tags.Add(StandInTag.Parse("1:300833B2DDD9014000000001"));
            device.Start();
            // raw and echo=0 keep the pty from altering or echoing bytes, and link= puts a symlink
            // to the pty at the temp path.
            ProcessStartInfo start = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + path + " tcp:127.0.0.1:9090");
            start.UseShellExecute = false;
            socat = Process.Start(start);
            // socat makes the link only after it starts, so the path is polled for up to about 2
            // s.
            StandInFixture.WaitFor(() => File.Exists(path));
            reader = SReader.Create("sld://" + path);
        }

        public void Dispose()
        {
            reader.ShutDown();
            socat.Kill();
            device.Stop();
        }

        [Fact]
        public void ReaderWorksOverTheSerialLine()
        {
            // The rate is set before Connect opens the line.
            reader.SetRate(57600);
            reader.Connect();
            Assert.Equal(4, reader.GetReaderInfo().AntCount);
            reader.SetScanTime(100);
            List<string> epcs = new List<string>();
            reader.TagRead += (sender, e) => epcs.Add(e.TagData.EpcString);
            // Inventry returns when the 100 ms scan time ends, and TagRead is raised for each tag
            // found before then.
            reader.Inventry((int)SReader.ANTLSIT.ANT1, null);
            Assert.Contains("300833B2DDD9014000000001", epcs);
        }

        [Fact]
        public void GpioIsRefusedOnTheSerialLine()
        {
            StandInFixture.Refused("串口连接不支持此功能", () => reader.SetGPO(1, 1, 0));
            StandInFixture.Refused("串口连接不支持此功能", () => reader.Gpi_Listeners_start());
        }
    }
}
