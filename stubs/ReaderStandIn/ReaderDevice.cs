// Stand-in for the reader device, not a real reader: it listens on Address, port 9090 for the
// reader's framed commands and 8091 for GPIO, and answers what src/SerialReader.cs sends from the
// state it keeps, as ../shared/reader-protocol.md describes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BraneRio;

namespace ReaderStandIn
{
    public class ReaderDevice
    {
        public const int CommandPort = 9090;
        public const int GpioPort = 8091;
        public const int PortCount = 4;
        public const int MinPower = 0;
        public const int MaxPower = 33;

        public string Address = "127.0.0.1";
        public List<StandInTag> Tags = new List<StandInTag>();
        public bool[] Connected = { true, true, true, true };
        public int Region = (int)SReader.Region.PRC2;
        public int[] Powers = { 30, 30, 30, 30 };
        public int Rate = 1;
        public int Q = 4;
        public int Session = 0;
        public int Target = 0;
        public int ScanTime = 1000;
        public bool Buzzer = true;
        /// <summary>IP, mask and gateway, four bytes each.</summary>
        public byte[] Ip = new byte[12];
        /// <summary>Antenna mask chosen by 02,00.</summary>
        public int SelectedAntenna = 1;
        public Dictionary<int, int> Gpo = new Dictionary<int, int>();
        public List<byte> Firmware = new List<byte>();

        private static readonly byte[] Ok = { 0 };
        private TcpListener commandListener;
        private TcpListener gpioListener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>One connection: writes from several threads go out whole.</summary>
        private class Link
        {
            public NetworkStream Stream;
            public ManualResetEvent Inventory;
            public Action After;

            public void Send(byte[] bytes)
            {
                lock (this)
                    Stream.Write(bytes, 0, bytes.Length);
            }

            public void Send(int cat, int cmd, byte[] payload)
            {
                Send(Frame(cat, cmd, payload));
            }
        }

        #region Listening
        /// <summary>Open connections on both ports.</summary>
        public int Connections
        {
            get { lock (clients) return clients.Count; }
        }

        public void Start()
        {
            commandListener = Listen(CommandPort, ServeCommands);
            gpioListener = Listen(GpioPort, ServeGpio);
        }

        public void Stop()
        {
            commandListener.Stop();
            gpioListener.Stop();
            lock (clients)
                foreach (TcpClient client in clients)
                    client.Close();
        }

        private TcpListener Listen(int port, Action<Link> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Address), port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    lock (clients)
                        clients.Add(client);
                    Background(() =>
                    {
                        Link link = new Link();
                        try
                        {
                            link.Stream = client.GetStream();
                            serve(link);
                        }
                        catch (Exception e)
                        {
                            if (!(e is IOException || e is ObjectDisposedException || e is InvalidOperationException))
                                Console.Error.WriteLine(e);
                        }
                        if (link.Inventory != null)
                            link.Inventory.Set();
                        client.Close();
                        lock (clients)
                            clients.Remove(client);
                    });
                }
            });
            return listener;
        }

        private static void Background(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region Framing
        private void ServeCommands(Link link)
        {
            while (true)
            {
                int first = link.Stream.ReadByte();
                if (first < 0)
                    return;
                if (first == 0xFF)
                {
                    // Firmware block: FF, n, 0D, n data bytes.
                    int n = ReadExactly(link.Stream, 2)[0];
                    byte[] block = ReadExactly(link.Stream, n);
                    lock (this)
                        Firmware.AddRange(block);
                    link.Send(new byte[] { 0xFF, 0x02, 0x0D, 0x00 });
                }
                else if (first == 'Z')
                {
                    // 00 01 CAT CMD [LENH LENL] PARAMS CRC; 0xFB and 0xFC have no length field.
                    byte[] head = ReadExactly(link.Stream, 4);
                    int cmd = head[3];
                    byte[] lenField = (cmd == 0xFB || cmd == 0xFC) ? new byte[0] : ReadExactly(link.Stream, 2);
                    int len = cmd == 0xFB ? 12 : cmd == 0xFC ? 0 : (lenField[0] << 8) | lenField[1];
                    byte[] p = ReadExactly(link.Stream, len);
                    byte[] crc = ReadExactly(link.Stream, 2);
                    List<byte> message = new List<byte>(head);
                    message.AddRange(lenField);
                    message.AddRange(p);
                    byte[] expected = CRC16Util.makeCrc16_1021(message.ToArray());
                    if (expected[0] != crc[0] || expected[1] != crc[1])
                        continue;
                    byte[] reply;
                    lock (this)
                        reply = Handle(link, head[2], cmd, p);
                    if (reply != null)
                        link.Send(head[2], cmd, reply);
                    if (link.After != null)
                        link.After();
                    link.After = null;
                }
            }
        }

        public static byte[] Frame(int cat, int cmd, byte[] payload)
        {
            byte[] frame = new byte[9 + payload.Length];
            frame[0] = (byte)'Z';
            frame[2] = 0x01;
            frame[3] = (byte)cat;
            frame[4] = (byte)cmd;
            frame[5] = (byte)(payload.Length >> 8);
            frame[6] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 7, payload.Length);
            byte[] body = new byte[6 + payload.Length];
            Array.Copy(frame, 1, body, 0, body.Length);
            Array.Copy(CRC16Util.makeCrc16_1021(body), 0, frame, 7 + payload.Length, 2);
            return frame;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = stream.Read(buffer, got, count - got);
                if (n <= 0)
                    throw new EndOfStreamException();
                got += n;
            }
            return buffer;
        }
        #endregion

        #region Commands
        private byte[] Handle(Link link, int cat, int cmd, byte[] p)
        {
            if (cat == 0x01 && cmd == 0x00)
                return new byte[] { MinPower, MaxPower, PortCount };
            if (cat == 0x01 && cmd == 0x1E)
            {
                Buzzer = p[0] == 0x00;
                return Ok;
            }
            switch (cmd)
            {
                case 0x00:
                    if (!ValidMask(U32(p, 0)))
                        return Status(1);
                    SelectedAntenna = U32(p, 0);
                    return Ok;
                case 0x01:
                    return SetPowers(p);
                case 0x02:
                    byte[] powers = new byte[2 * PortCount];
                    for (int i = 0; i < PortCount; i++)
                    {
                        powers[2 * i] = (byte)(i + 1);
                        powers[2 * i + 1] = (byte)Powers[i];
                    }
                    return powers;
                case 0x03:
                    if (!Enum.IsDefined(typeof(SReader.Region), (int)p[0]))
                        return Status(1);
                    Region = p[0];
                    return Ok;
                case 0x04:
                    return new byte[] { (byte)Region };
                case 0x05:
                    return new byte[] { (byte)SelectedAntenna, (byte)(PortsConnected(SelectedAntenna) ? 20 : 0) };
                case 0x0B:
                    return SetProfile(p);
                case 0x0C:
                    return new byte[] { (byte)Rate, (byte)Q, (byte)Session, (byte)Target };
                case 0xE0:
                    int time = U16(p, 1);
                    if (time < 30 || time > 5000)
                        return Status(1);
                    ScanTime = time;
                    return Ok;
                case 0xE1:
                    return new byte[] { 0x01, (byte)(ScanTime >> 8), (byte)ScanTime };
                case 0xFB:
                    Ip = p;
                    return Ok;
                case 0xFC:
                    return (byte[])Ip.Clone();
                case 0x10:
                    return StartInventory(link, p);
                case 0xFF:
                    ManualResetEvent running = link.Inventory;
                    if (running != null)
                        link.After = () => running.Set();
                    return Ok;
                case 0x11:
                    return Status(Write(p));
                case 0x12:
                    return Status(Lock(p));
                case 0x13:
                    return Status(Kill(p));
            }
            return null;
        }

        private byte[] SetPowers(byte[] p)
        {
            for (int i = 0; i + 1 < p.Length; i += 2)
            {
                if (p[i] < 1 || p[i] > PortCount)
                    return Status(1);
                if (p[i + 1] < MinPower || p[i + 1] > MaxPower)
                    return Status(2);
            }
            for (int i = 0; i + 1 < p.Length; i += 2)
                Powers[p[i] - 1] = p[i + 1];
            return Ok;
        }

        private byte[] SetProfile(byte[] p)
        {
            int[] limits = { 0, 0xFF, 15, 3, 1 };
            for (int i = 0; i + 1 < p.Length; i += 2)
                if (p[i] < 1 || p[i] > 4 || p[i + 1] > limits[p[i]])
                    return Status(1);
            for (int i = 0; i + 1 < p.Length; i += 2)
            {
                if (p[i] == 1) Rate = p[i + 1];
                if (p[i] == 2) Q = p[i + 1];
                if (p[i] == 3) Session = p[i + 1];
                if (p[i] == 4) Target = p[i + 1];
            }
            return Ok;
        }
        #endregion

        #region Inventory
        private byte[] StartInventory(Link link, byte[] p)
        {
            int mask = U32(p, 0);
            Dictionary<int, byte[]> tlvs = Tlvs(p, 5, true);
            if (!ValidMask(mask))
                return Status(1);
            if (tlvs == null)
                return Status(6);
            byte[] filter = Filter(tlvs);
            if (filter != null && filter[0] > 3)
                return Status(2);
            int readId = 0;
            for (int id = 2; id <= 4; id++)
                if (tlvs.ContainsKey(id))
                    readId = id;
            byte[] read = readId == 0 ? null : tlvs[readId];
            if (read != null && read[read.Length - 1] == 0)
                return Status(readId + 1);
            int password = tlvs.ContainsKey(5) ? U32(tlvs[5], 0) : 0;
            ManualResetEvent stop = new ManualResetEvent(false);
            link.Inventory = stop;
            link.After = () => Background(() => RunInventory(link, mask, filter, readId, read, password, stop));
            return Ok;
        }

        private void RunInventory(Link link, int mask, byte[] filter, int readId, byte[] read, int password, ManualResetEvent stop)
        {
            try
            {
                if (!PortsConnected(mask))
                {
                    link.Send(0x12, 0x03, new byte[] { 0x02 });
                    return;
                }
                DateTime end = DateTime.Now.AddMilliseconds(ScanTime);
                do
                {
                    List<byte[]> reports = new List<byte[]>();
                    lock (this)
                        foreach (StandInTag tag in FindTags(mask, filter))
                            reports.Add(Report(tag, readId, read, password));
                    foreach (byte[] report in reports)
                        link.Send(0x12, 0x00, report);
                    link.Send(0x12, 0x02, new byte[0]);
                } while (DateTime.Now < end && !stop.WaitOne(50));
                link.Send(0x12, 0x01, new byte[0]);
            }
            catch (Exception)
            {
                // The link closed while the inventory ran.
            }
        }

        /// <summary>12,00 payload: epcLen, epc, pc, antenna, rssi TLV, then the read data or its failure.</summary>
        private byte[] Report(StandInTag tag, int readId, byte[] read, int password)
        {
            List<byte> r = new List<byte>();
            byte[] epc = tag.Epc;
            AddU16(r, epc.Length);
            r.AddRange(epc);
            AddU16(r, tag.Pc);
            r.Add((byte)tag.Antenna);
            r.Add(0x01);
            r.Add((byte)(40 + Powers[tag.Antenna - 1]));
            if (read != null)
            {
                // Read TLV 02 is the TID, 03 user memory, 04 the reserved bank.
                int bank = readId == 2 ? 2 : readId == 3 ? 3 : 0;
                int ptr = readId == 2 ? read[0] : U16(read, 0);
                byte[] data;
                int status = ReadWords(tag, bank, ptr, read[read.Length - 1], password, out data);
                if (status != 0)
                {
                    r.Add(0x02);
                    r.Add((byte)status);
                }
                else
                {
                    r.Add((byte)(bank == 0 ? 0x03 : bank == 2 ? 0x04 : 0x05));
                    AddU16(r, data.Length);
                    r.AddRange(data);
                }
            }
            return r.ToArray();
        }

        /// <summary>Returns 0, 3 where the read passes the bank's end, or 4 where the reserved bank is locked.</summary>
        private static int ReadWords(StandInTag tag, int bank, int ptr, int words, int password, out byte[] data)
        {
            data = null;
            byte[] memory = tag.Bank(bank);
            if (2 * (ptr + words) > memory.Length)
                return 3;
            for (int w = ptr; bank == 0 && w < ptr + words; w++)
            {
                Gen2.LockType state = tag.Locks[StandInTag.LockBankOf(0, w)];
                if (state == Gen2.LockType.PERMANENTLOCK || (state == Gen2.LockType.LOCK && password != tag.AccessPassword))
                    return 4;
            }
            data = new byte[2 * words];
            Array.Copy(memory, 2 * ptr, data, 0, data.Length);
            return 0;
        }
        #endregion

        #region Tag access
        private int Write(byte[] p)
        {
            int mask = U32(p, 0), bank = p[4], ptr = U16(p, 5), count = U16(p, 7);
            Dictionary<int, byte[]> tlvs = Tlvs(p, 9 + count, false);
            if (!ValidMask(mask))
                return 1;
            if (tlvs == null || bank > 3 || count == 0 || count % 2 != 0)
                return 3;
            StandInTag tag;
            int status = FirstTag(mask, tlvs, 0x0A, out tag);
            if (status != 0)
                return status;
            byte[] memory = tag.Bank(bank);
            if (2 * ptr + count > memory.Length)
                return 6;
            int password = tlvs.ContainsKey(2) ? U32(tlvs[2], 0) : 0;
            for (int w = ptr; w < ptr + count / 2; w++)
            {
                Gen2.LockType state = tag.Locks[StandInTag.LockBankOf(bank, w)];
                if (state == Gen2.LockType.PERMANENTLOCK)
                    return 7;
                if (state == Gen2.LockType.LOCK && password != tag.AccessPassword)
                    return 8;
            }
            Array.Copy(p, 9, memory, 2 * ptr, count);
            if (bank == 1)
                tag.UpdateCrc();
            return 0;
        }

        private int Lock(byte[] p)
        {
            int mask = U32(p, 0), lockBank = p[4], lockType = p[5];
            Dictionary<int, byte[]> tlvs = Tlvs(p, 6, false);
            if (!ValidMask(mask))
                return 1;
            if (tlvs == null || lockBank > 4 || lockType > 3)
                return 3;
            StandInTag tag;
            int status = FirstTag(mask, tlvs, 0x0A, out tag);
            if (status != 0)
                return status;
            if ((tlvs.ContainsKey(2) ? U32(tlvs[2], 0) : 0) != tag.AccessPassword)
                return 8;
            Gen2.LockType state = tag.Locks[lockBank];
            if ((state == Gen2.LockType.PERMANENTLOCK || state == Gen2.LockType.PERMANENTUNLOCK) && (int)state != lockType)
                return 7;
            tag.Locks[lockBank] = (Gen2.LockType)lockType;
            return 0;
        }

        private int Kill(byte[] p)
        {
            int mask = U32(p, 0), password = U32(p, 4);
            Dictionary<int, byte[]> tlvs = Tlvs(p, 8, false);
            if (!ValidMask(mask))
                return 1;
            if (tlvs == null)
                return 2;
            StandInTag tag;
            int status = FirstTag(mask, tlvs, 7, out tag);
            if (status != 0)
                return status;
            if (password == 0 || password != tag.KillPassword)
                return 5;
            tag.Killed = true;
            return 0;
        }
        #endregion

        #region Rules
        private static bool ValidMask(int mask)
        {
            return mask != 0 && (mask & ~((1 << PortCount) - 1)) == 0;
        }

        private bool PortsConnected(int mask)
        {
            for (int port = 0; port < PortCount; port++)
                if ((mask >> port & 1) != 0 && !Connected[port])
                    return false;
            return true;
        }

        /// <summary>Live tags on a connected antenna of the mask that match the filter.</summary>
        private List<StandInTag> FindTags(int mask, byte[] filter)
        {
            List<StandInTag> found = new List<StandInTag>();
            foreach (StandInTag tag in Tags)
                if (!tag.Killed && (mask >> (tag.Antenna - 1) & 1) != 0 && Connected[tag.Antenna - 1] && Matches(tag, filter))
                    found.Add(tag);
            return found;
        }

        /// <summary>
        /// The first live tag on the mask that the filter TLV selects: returns 0, 2 where the
        /// filter's bank is above 3, or lost where no tag answers.
        /// </summary>
        private int FirstTag(int mask, Dictionary<int, byte[]> tlvs, int lost, out StandInTag tag)
        {
            tag = null;
            byte[] filter = Filter(tlvs);
            if (filter != null && filter[0] > 3)
                return 2;
            List<StandInTag> found = FindTags(mask, filter);
            if (found.Count == 0)
                return lost;
            tag = found[0];
            return 0;
        }

        /// <summary>Filter: bank, bit address u16, bit count u8, mask bits.</summary>
        private static bool Matches(StandInTag tag, byte[] filter)
        {
            if (filter == null)
                return true;
            byte[] memory = tag.Bank(filter[0]);
            int adr = U16(filter, 1), bits = filter[3];
            if (adr + bits > 8 * memory.Length || bits > 8 * (filter.Length - 4))
                return false;
            for (int i = 0; i < bits; i++)
                if (Bit(memory, adr + i) != Bit(filter, 32 + i))
                    return false;
            return true;
        }

        private static byte[] Filter(Dictionary<int, byte[]> tlvs)
        {
            return tlvs.ContainsKey(1) ? tlvs[1] : null;
        }

        /// <summary>
        /// TLVs from start on: 01 is the filter with a length field; 02 is the TID read (two bytes)
        /// in an inventory and the access password elsewhere; 03, 04 reads; 05 the password. Null
        /// where they do not parse.
        /// </summary>
        private static Dictionary<int, byte[]> Tlvs(byte[] p, int start, bool inventory)
        {
            Dictionary<int, byte[]> tlvs = new Dictionary<int, byte[]>();
            int i = start;
            while (i < p.Length)
            {
                int id = p[i++];
                int len;
                if (id == 0x01 && i + 2 <= p.Length)
                {
                    len = U16(p, i);
                    i += 2;
                }
                else if (id == 0x02)
                    len = inventory ? 2 : 4;
                else if ((id == 0x03 || id == 0x04) && inventory)
                    len = 3;
                else if (id == 0x05 && inventory)
                    len = 4;
                else
                    return null;
                if (i + len > p.Length)
                    return null;
                byte[] value = new byte[len];
                Array.Copy(p, i, value, 0, len);
                tlvs[id] = value;
                i += len;
            }
            return tlvs;
        }

        private static byte[] Status(int status)
        {
            return new byte[] { (byte)status };
        }

        private static int Bit(byte[] bytes, int index)
        {
            return (bytes[index / 8] >> (7 - index % 8)) & 1;
        }

        private static int U16(byte[] b, int i)
        {
            return (b[i] << 8) | b[i + 1];
        }

        private static int U32(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }

        private static void AddU16(List<byte> list, int value)
        {
            list.Add((byte)(value >> 8));
            list.Add((byte)value);
        }
        #endregion

        #region GPIO
        /// <summary>
        /// Each GPO pin is wired to the GPI pin of the same number; a pin-0 frame every second
        /// keeps the host's listener, which gives up after 6 s of silence, alive.
        /// </summary>
        private void ServeGpio(Link link)
        {
            Timer keepAlive = new Timer(state =>
            {
                try { link.Send(new byte[] { 0x06, 0xFF, 0xB3, 0, 0, 0, 0 }); }
                catch (Exception) { }
            }, null, 1000, 1000);
            try
            {
                while (true)
                {
                    // 07 FF B2 pin level delay 00 00
                    byte[] gpo = ReadExactly(link.Stream, 8);
                    if (gpo[2] != 0xB2)
                        continue;
                    lock (this)
                        Gpo[gpo[3]] = gpo[4];
                    link.Send(new byte[] { 0x06, 0xFF, 0xB3, gpo[3], gpo[4], 0, 0 });
                }
            }
            finally
            {
                keepAlive.Dispose();
            }
        }
        #endregion
    }
}
