/*
 * Runs round trips of the reader's settings over the fixture's TCP link. Each setter is checked by
 * the matching getter or by the state the ReaderDevice records. Other tests cover the connection's
 * lifetime, the frames that Transport reports, and the refusals. Refused expects a
 * ReaderCommException with exactly the given message. That message comes from the device's reply,
 * or, for SetIP, from a check made before any frame is sent.
 */
using System.Collections.Generic;
using Xunit;

namespace BraneRio.Tests
{
    public class ReaderSettingsTests : StandInFixture
    {
        [Fact]
        public void ConnectTwiceLogsAndShutDownCloses()
        {
            List<string> log = new List<string>();
            // A second Connect on an open link logs exactly one message, which contains "already
            // open", and opens no second connection on the device.
            reader.Log += log.Add;
            reader.Connect();
            Assert.Contains("already open", Assert.Single(log));
            WaitFor(() => device.Connections == 1);
            Assert.Equal(1, device.Connections);

            reader.ShutDown();
            WaitFor(() => device.Connections == 0);
            Assert.Equal(0, device.Connections);
        }

        [Fact]
        public void ConnectWithoutReaderFails()
        {
            // With the device stopped, Create still returns a reader; only Connect throws.
            device.Stop();
            Assert.Throws<ReaderCommException>(() => SReader.Create("tcp://127.0.0.1").Connect());
        }

        [Fact]
        public void ReaderInfo()
        {
            device.Region = (int)SReader.Region.ETSI;
            ReaderInfo info = reader.GetReaderInfo();
            // The power range is 0 to 33 with four antennas, and Region reports whatever the
            // device was given.
            Assert.Equal(new[] { 0, 33, 4, (int)SReader.Region.ETSI },
                         new[] { info.MinPower, info.MaxPower, info.AntCount, info.Region });
        }

        [Fact]
        public void RegionRoundTrip()
        {
            reader.SetRegion(SReader.Region.FCC);
            Assert.Equal((int)SReader.Region.FCC, reader.GetReaderInfo().Region);
        }

        [Fact]
        public void PowerRoundTrip()
        {
            // One value per antenna. Five values, or a value above the maximum of 33, are refused
            // further down.
            reader.SetPortReadPower(new[] { 10, 20, 30, 33 });
            Assert.Equal(new[] { 10, 20, 30, 33 }, reader.GetPortReadPower());
        }

        [Fact]
        public void ProfileRoundTripLeavesOutUnsetFields()
        {
            // Tracing the three calls: the first gives q 7, session 2, target 1. The second leaves
            // target at 1 and gives q 5, session 1. The one-argument form changes only session, to
            // 3. So fields a constructor leaves out keep the reader's earlier value.
            reader.SetProfile(new Gen2.Protocol(1, 2, 7, 1));
            AssertProfile(7, 2, 1);
            reader.SetProfile(new Gen2.Protocol(1, 1, 5));
            AssertProfile(5, 1, 1);
            reader.SetProfile(new Gen2.Protocol(3));
            AssertProfile(5, 3, 1);
        }

        /// <summary>
        /// The three values are compared as one array so that a failure shows all of them.
        /// </summary>
        private void AssertProfile(int q, int session, int target)
        {
            Gen2.Protocol profile = reader.GetProfile();
            Assert.Equal(new[] { q, session, target }, new[] { profile.q, profile.session, profile.target });
        }

        [Fact]
        public void ScanTimeRoundTrip()
        {
            reader.SetScanTime(1234);
            Assert.Equal(1234, reader.GetScanTime());
        }

        [Fact]
        public void IpRoundTrip()
        {
            Ip_Info info = new Ip_Info();
            info.Ip1 = 10; info.Ip2 = 1; info.Ip3 = 2; info.Ip4 = 200;
            info.Mask1 = 255; info.Mask2 = 255; info.Mask3 = 255; info.Mask4 = 0;
            info.Gate1 = 10; info.Gate2 = 1; info.Gate3 = 2; info.Gate4 = 1;
            reader.SetIP(info);
            Ip_Info back = reader.GetIp();
            // The getter turns the octets back into dotted strings for the address, mask and
            // gateway.
            Assert.Equal(new[] { "10.1.2.200", "255.255.255.0", "10.1.2.1" }, new[] { back.IP(), back.Mask(), back.Gate() });
        }

        [Fact]
        public void Buzzer()
        {
            reader.SetBuzzer(false);
            Assert.False(device.Buzzer);
            reader.SetBuzzer(true);
            Assert.True(device.Buzzer);
        }

        [Fact]
        public void ReturnLossOfTheSelectedAntenna()
        {
            // openRFID picks antenna 2, and CheckAntReturnLoss returns the antenna number followed
            // by its return loss.
            reader.openRFID((int)SReader.ANTLSIT.ANT2);
            Assert.Equal(new[] { 2, 20 }, reader.CheckAntReturnLoss());
            // Connected is zero-based, so index 1 is antenna 2. Once that antenna is disconnected,
            // its loss reads 0.
            device.Connected[1] = false;
            Assert.Equal(new[] { 2, 0 }, reader.CheckAntReturnLoss());
        }

        [Fact]
        public void TransportSeesEachFrame()
        {
            List<TransportListenerEventArgs> frames = new List<TransportListenerEventArgs>();
            reader.Transport += (sender, e) => frames.Add(e);
            // One GetScanTime must produce exactly one sent frame and one received frame.
            reader.GetScanTime();

            Assert.Equal(2, frames.Count);
            Assert.True(frames[0].Tx);
            // Only the first seven of the nine bytes sent are compared.
            Assert.Equal(new byte[] { (byte)'Z', 0x00, 0x01, 0x02, 0xE1, 0x00, 0x00 }, new List<byte>(frames[0].Data).GetRange(0, 7));
            Assert.Equal(9, frames[0].Data.Length);
            Assert.False(frames[1].Tx);
            // The received frame must equal what ReaderDevice.Frame builds for that reply, and its
            // event carries the 5000 ms read timeout.
            Assert.Equal(ReaderStandIn.ReaderDevice.Frame(0x02, 0xE1, new byte[] { 0x01, 0x03, 0xE8 }), frames[1].Data);
            Assert.Equal(5000, frames[1].Timeout);
        }

        [Fact]
        public void BadValuesAreRefusedByTheReader()
        {
            // Going by the profile round trip above, the refused profiles carry q 16, session 4
            // and target 2. A scan time of 20 and antenna mask 0x10 are also refused.
            Refused("端口参数读写器硬件不支持", () => reader.SetPortReadPower(new[] { 10, 10, 10, 10, 10 }));
            Refused("功率参数读写器硬件不支持", () => reader.SetPortReadPower(new[] { 34 }));
            Refused("频段设置失败", () => reader.SetRegion((SReader.Region)9));
            Refused("基带参数设置失败", () => reader.SetProfile(new Gen2.Protocol(1, 0, 16, 0)));
            Refused("基带参数设置失败", () => reader.SetProfile(new Gen2.Protocol(4)));
            Refused("基带参数设置失败", () => reader.SetProfile(new Gen2.Protocol(1, 0, 4, 2)));
            Refused("最大停留时间设置失败", () => reader.SetScanTime(20));
            Refused("射频设置失败", () => reader.openRFID(0x10));
        }

        [Fact]
        public void SetIpRefusesAnOctetAbove255BeforeSending()
        {
            // The other octets keep their default of 0. A count of 0 frames shows that the range
            // check runs before anything is sent.
            int sent = 0;
            reader.Transport += (sender, e) => sent++;
            Ip_Info info = new Ip_Info();
            info.Ip1 = 256;
            Refused("ip字段范围0~255", () => reader.SetIP(info));
            Assert.Equal(0, sent);
        }
    }
}
