/*
 * Checks the GPIO output, the GPI listener, shutdown while listening, and firmware upload on a
 * reader connected to the ReaderDevice that StandInFixture starts. Each test calls the reader,
 * then polls the device's recorded state or the raised events with WaitFor. An output set on the
 * device comes back as a GPI event for the same pin while the listener runs, and the listener
 * holds a second connection to the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BraneRio.Tests
{
    public class GpioFirmwareTests : StandInFixture
    {
        [Fact]
        public void SetGpoSetsTheOutput()
        {
            reader.SetGPO(3, 1, 0);
            // WaitFor gives up silently after about 2 s (100 tries of 20 ms), so the Assert after
            // it is what reports a failure.
            WaitFor(() => device.Gpo.ContainsKey(3));
            Assert.Equal(1, device.Gpo[3]);
        }

        [Fact]
        public void GpiListenerRaisesTheWiredPinUntilStopped()
        {
            List<Gpio_Pin> pins = new List<Gpio_Pin>();
            // The handler can run on another thread than the test, hence the lock on the list.
            reader.GpioStatus += (sender, e) => { lock (pins) pins.Add(e.Gpio_Pin); };
            reader.Gpi_Listeners_start();
            reader.SetGPO(2, 1, 0);
            WaitFor(() => pins.Count > 0);
            Gpio_Pin pin = Assert.Single(pins);
            Assert.Equal(new[] { 2, 1 }, new[] { pin.Id, pin.High });

            reader.Gpi_Listeners_stop();
            reader.SetGPO(2, 0, 0);
            WaitFor(() => device.Gpo[2] == 0);
            // Once the device shows pin 2 low, a further 300 ms leaves room for a late event; the
            // list must still hold only the first one.
            Thread.Sleep(300);
            Assert.Single(pins);
        }

        [Fact]
        public void ShutDownWhileListeningClosesBothLinks()
        {
            reader.Gpi_Listeners_start();
            reader.SetGPO(1, 1, 0);
            // One connection is the command link and the other is opened by the listener.
            WaitFor(() => device.Connections == 2);
            Assert.Equal(2, device.Connections);
            // ShutDown runs on a task so that a hang fails the test after 5 s instead of blocking
            // the run.
            Assert.True(Task.Run(() => reader.ShutDown()).Wait(5000), "ShutDown hangs");
            WaitFor(() => device.Connections == 0);
            Assert.Equal(0, device.Connections);
        }

        [Fact]
        public void FirmwareUpdateSendsTheWholeFile()
        {
            byte[] image = new byte[600];
            // Seed 7 gives the same 600 bytes on every run.
            new Random(7).NextBytes(image);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            reader.FirmWare_Update(path);
            File.Delete(path);
            Assert.Equal(image, device.Firmware.ToArray());

            // The file is gone by now, so a second update must throw FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => reader.FirmWare_Update(path));
        }
    }
}
