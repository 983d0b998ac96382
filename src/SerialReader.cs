/*
 * Drives a reader over a byte transport. Requests are built in a Message buffer, and SendMessage
 * frames them with a 'Z' header byte and two CRC bytes. ReceiveMessage finds the 'Z' in each
 * reply, checks its length and CRC, and copies it back into the same Message. Most commands send a
 * fixed four-byte header, a big-endian length and data bytes, then read the reply's command echo
 * at index 4 and status at index 7 to decide whether to throw ReaderCommException. Inventory and
 * tag reads loop over further frames, decode tag records and raise OnTagRead until an end frame
 * arrives. GPIO uses a separate TCP transport opened lazily, with a background thread raising
 * OnReadGpio, and firmware update streams file chunks over the serial transport.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BraneRio
{
    /// <summary>
    /// Implements the SReader operations against the SerialTransport given to the constructor. A
    /// second transport, transportTCP, is created only for GPIO work. An instance holds one
    /// connection and its own settings, such as baud rate and timeout. Each command's reply is
    /// written back into the same Message that carried the request.
    /// </summary>
    public class SerialReader:SReader
    {
        /// <summary>
        /// Fixed-size byte buffer with separate write and read cursors. Setters append big-endian
        /// values at writeIndex and getters consume big-endian values at readIndex. The get...at
        /// forms read at an absolute offset and move neither cursor. Nothing here checks bounds, so
        /// writing or reading past data.Length raises IndexOutOfRangeException from the array
        /// access.
        /// </summary>
        public class Message
        {
            // message data array
            public byte[] data;
            // write index into the message array
            public int writeIndex;
            // read index into the message array
            public int readIndex;

            /// @brief Message with size 256 bytes.
            public Message()
            {
                // readIndex keeps its field default of zero, so a fresh message reads from the
                // start.
                data = new byte[256];
                writeIndex = 0;
            }

            /**
             * \brief Message with arbitrary size in bytes.
             * @param size 
             */
            public Message(int size)
            {
                // The caller picks the capacity; the inventory and single-tag read methods use
                // 1024 here.
                data = new byte[size];
                writeIndex = 0;
            }

            /**
             * \brief Write a unsigned int of bitsize 8 to the next position in the message.
             * @param val Value
             */
            public void setu8(int val)
            {
                // Only the low eight bits are kept, so 0x1234 is stored as 0x34 and -1 as 0xFF.
                data[writeIndex++] = (byte)(val & 0xFF);
            }

            /**
             * \brief Write a unsigned int of bitsize 16 to the next position in the message.
             * @param val Value
             */
            public void setu16(int val)
            {
                // High byte first, so 0x0102 is stored as 01 02; bits above the low 16 are
                // dropped.
                data[writeIndex++] = (byte)((val >> 8) & 0xFF);
                data[writeIndex++] = (byte)((val) & 0xFF);
            }

            //! Write a unsigned int of bitsize 32 to the next position in the message.
            public void setu32(int val)
            {
                // Four bytes, most significant first, so 0x0A0B0C0D is stored as 0A 0B 0C 0D; a
                // negative int is written as its two's-complement bytes.
                data[writeIndex++] = (byte)((val >> 24) & 0xFF);
                data[writeIndex++] = (byte)((val >> 16) & 0xFF);
                data[writeIndex++] = (byte)((val >> 8) & 0xFF);
                data[writeIndex++] = (byte)((val) & 0xFF);
            }

            /**
             * \brief Write an array of bytes to the next position in the message.
             * @param array Array
             */
            public void setbytes(byte[] array)
            {
                // A null array writes nothing and leaves writeIndex unchanged.
                if (array != null)
                {
                    setbytes(array, 0, array.Length);
                }
            }

            /**
             * \brief Write a subarray of bytes to the next position in the message.
             * @param array Subarray
             * @param start Start of subarray
             * @param length Length of subarray
             */
            public void setbytes(byte[] array, int start, int length)
            {
                // Copies length bytes from array[start] to the write position, then advances
                // writeIndex by the same count. If the range does not fit either array, Array.Copy
                // throws before the cursor moves.
                Array.Copy(array, start, data, writeIndex, length);
                writeIndex += length;
            }

            /**
             * \brief Read unsigned int bitsize 8 from next position in message.
             */
            public int getu8()
            {
                // Post-increment reads the byte under the cursor, then advances readIndex by one.
                return getu8at(readIndex++);
            }

            /**
             * \brief Read unsigned int bitsize 16 from next position in message.
             */
            public int getu16()
            {                
                // Reads two bytes at readIndex, high byte first, then moves the cursor past them;
                // the result is in 0..65535.
                int r = getu16at(readIndex);
                readIndex += 2;
                return r;
            }


            /**
             * \brief Read signed int bitsize 16 from next position in message.
             */
            public Int16 gets16()
            {
               // The unsigned 16-bit value is narrowed to Int16, so 0xFFFE reads as -2 and 0x7FFF
               // as 32767.
               Int16 r = (Int16)getu16at(readIndex);
                readIndex += 2;
                return r;
            }

            /**
             * \brief Read unsigned int bitsize 24 from next position in message.
             */
            public int getu24()
            {
                // Three bytes, high first, give 0..0xFFFFFF; the cursor then moves past all three.
                int r = getu24at(readIndex);
                readIndex += 3;
                return r;
            }

            /**
             * \brief Read unsigned int bitsize 32 from next position in message.
             */
            public int getu32()
            {
                // The result is a signed int, so a first byte of 0x80 or more gives a negative
                // value; for example, 80 00 00 00 reads as int.MinValue.
                int r = getu32at(readIndex);
                readIndex += 4;
                return r;
            }


            /**
             * \brief Read a number of bytes from next position in message.
             * @param destination Destination array
             * @param length Number of bytes to read
            */
            public void getbytes(byte[] destination, int length)
            {
                // Copies into destination from index 0, then advances readIndex by length; a
                // length of 0 copies nothing.
                Array.Copy(data, readIndex, destination, 0, length);
                readIndex += length;
            }

            /**
             * \brief Read unsigned int bitsize 8 from specified position in message.
             */
            public int getu8at(int offset)
            {
                // Returns 0..255 for the byte at offset without touching readIndex, which is why
                // callers use this form to peek at header and status bytes.
                return (data[offset] & 255);
            }

            /**
             * \brief Read unsigned int bitsize 16 from specified position in message.
             */
            public int getu16at(int offset)
            {
                // Combines two bytes high first; for example, 01 2C at offset gives 0x012C = 300.
                return ((data[offset] & 255) << 8) |
                       ((data[offset + 1] & 255));
            }

            /**
             * \brief Read unsigned int bitsize 24 from specified position in message.
             */
            public int getu24at(int offset)
            {
                // Combines three bytes high first; for example, 01 00 00 gives 65536.
                return ((data[offset] & 255) << 16) |
                       ((data[offset + 1] & 255) << 8) |
                       ((data[offset + 2] & 255));
            }

            /**
             * \brief Read unsigned int bitsize 32 from specified position in message.
             */
            public int getu32at(int offset)
            {
                // Combines four bytes high first; shifting the first byte by 24 can set the sign
                // bit, so values from 0x80000000 up come back negative.
                return ((data[offset] & 255) << 24) |
                       ((data[offset + 1] & 255) << 16) |
                       ((data[offset + 2] & 255) << 8) |
                       ((data[offset + 3] & 255));
            }
        }

        /// <summary>
        /// Reader URI from the constructor. Connect turns its path into the port name, and
        /// gpio_init hands it to the TCP transport.
        /// </summary>
        private string _readerUri;
        /// <summary>
        /// HRESULT compared with Marshal.GetHRForException in the receive helpers. A matching
        /// failure is thrown again as TimeoutException, and any other failure is rethrown as is.
        /// </summary>
        private const uint ErrorCodeSocketIOException = 0x80131620;
        /// <summary>
        /// Main transport for every framed command and for firmware writes; ShutDown sets it to
        /// null.
        /// </summary>
        SerialTransport _serialPort = null;
        /// <summary>
        /// Used only by SetGPO and the GPI listener. It stays null until gpio_init runs and is
        /// closed again by Gpi_Listeners_stop or ShutDown.
        /// </summary>
        SerialTransportTCP transportTCP = null;
        /// <summary>
        /// Baud rate applied by the next Connect that finds the port closed; SetRate changes only
        /// this field.
        /// </summary>
        int currentBaudRate = 115200;
        /// <summary>
        /// Timeout value given to the transports in Connect and gpio_init and passed through the
        /// command helpers.
        /// </summary>
        int timeout = 5000;
        int readmode = 0;
        bool isReal = false;
        /// <summary>
        /// Thread running Recive; while it is non-null, Gpi_Listeners_start will not start a second
        /// listener.
        /// </summary>
        System.Threading.Thread gpio_thread = null;
        System.Threading.Thread real_thread = null;
        int module = 0;
        /// <summary>
        /// Loop condition for Recive. Gpi_Listeners_start sets it before the thread starts, and the
        /// stop and failure paths clear it.
        /// </summary>
        bool isGpi = false;
        /// <summary>
        /// Starting register value for calcCrc.
        /// </summary>
        ushort preset = 0xFFFF;
        /// <summary>
        /// Value XORed into the calcCrc register whenever the bit shifted out is 1.
        /// </summary>
        ushort polynomial = 0x8408;
        /// <summary>
        /// Only stores the URI and transport; nothing is opened until Connect.
        /// </summary>
        public SerialReader(string uri, SerialTransport st)
        {
            _readerUri = uri;
            _serialPort = st;
        }
        /// <summary>
        /// Upper case is used only for the comparison and the original text is kept: "/com3"
        /// becomes "com3", and a path not starting with "/COM" comes back unchanged.
        /// </summary>
        private static string UriPathToCom(string uriPath)
        {
            if (uriPath.ToUpper().StartsWith("/COM")) return uriPath.Substring(1);
            else return uriPath;
        }

        /// <summary>
        /// Replaces any existing TCP transport with a new one on TCP port 8091 for the same URI.
        /// Timeouts are set after open, with a fixed 6000 for reads.
        /// </summary>
        private void gpio_init()
        {
            if (transportTCP != null) transportTCP.Shutdown();

            transportTCP = new SerialTransportTCP(_readerUri);
            transportTCP.TcpPort = 8091;
            transportTCP.open();
            transportTCP.WriteTimeout = timeout;
            transportTCP.ReadTimeout = 6000;
        }

        /// <summary>
        /// Synchronized locks on this instance, so Connect cannot overlap ShutDown or the
        /// synchronized send and receive helpers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect()
        {
            try
            {
                // An already open transport is left as it is, so a later SetRate has no effect
                // until the port is closed and opened again.
                if (_serialPort.IsOpen)
                {
                    OnLog("Serial port " + _serialPort.PortName + " already open");
                }
                else
                {
                    // Port name, baud rate and TCP port are set before open. The timeouts are
                    // applied after open, and buffered input is flushed so stale bytes do not
                    // precede the first reply.
                    _serialPort.PortName = UriPathToCom(_readerUri);
                    _serialPort.BaudRate = currentBaudRate;
                    _serialPort.TcpPort = 9090;
                    _serialPort.open();
                    _serialPort.WriteTimeout = timeout;
                    _serialPort.ReadTimeout = timeout;
                    _serialPort.Flush();
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null _serialPort after ShutDown, surfaces as
                // ReaderCommException carrying only the original message.
                throw new ReaderCommException(e.Message);
            }


        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void ShutDown()
        {
            try
            {
                // Handlers are removed before any thread or transport is touched.
                handlerRemove();
                // The listener sets gpio_thread to null when it ends, so a local copy is used here.
                System.Threading.Thread thread = gpio_thread;
                if (thread != null)
                {
                    // Polls every 100 ms until the aborted thread has ended, so the TCP transport
                    // is not closed under a receive that is still running.
                    thread.Abort();
                    while (thread.IsAlive)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // Cleared here because an aborted Recive does not reach its own reset of this
                    // field.
                    gpio_thread = null;
                }
                if (transportTCP != null)
                {
                    transportTCP.Shutdown();
                    transportTCP = null;
                }
                if (_serialPort != null)
                {
                    _serialPort.Shutdown();
                    // Both transports end up null. Any exception is swallowed, so ShutDown never
                    // throws, and if one step throws, the steps after it are skipped.
                    _serialPort = null;
                }
            }
            catch (Exception)
            {

            }


        }

        #region
        /// <summary>
        /// Bitwise reflected CRC. Each byte is XORed into the low end of the register, followed by
        /// eight right shifts, with polynomial XORed in whenever the bit shifted out was 1. Only
        /// the first length bytes of message are used. rece passes the length byte, body and
        /// trailing CRC bytes together and treats a zero result as a valid frame.
        /// </summary>
        private UInt16 calcCrc(byte[] message, int length)
        {
            int i, j;
            UInt16 crcValue = preset;

            for (i = 0; i < length; i++)
            {
                crcValue = (UInt16)(crcValue ^ (message[i] & 0xff));
                for (j = 0; j < 8; j++)
                {
                    if ((crcValue & 0x01) == 1)
                    {
                        crcValue = (UInt16)((crcValue >> 1) ^ polynomial);
                    }
                    else
                    {
                        crcValue = (UInt16)(crcValue >> 1);
                    }
                }
            }
            return crcValue;
        }

        /// <summary>
        /// Receives a frame whose first byte counts the bytes after it and checks it with calcCrc.
        /// When the check fails, it resynchronises one byte at a time. The accepted frame is copied
        /// into m.data from index 0.
        /// </summary>
        private int rece(int timeout, Message m)
        {
            byte[] data = new byte[256];
            byte[] data1 = new byte[256];
            int len = 1, offset = 0, recvd = 0;
            int size = 0, flag_size;
            try
            {

                // Reads single bytes until one is at least 5, which becomes the frame length;
                // smaller values are dropped.
                while (true)
                {                   
                    recvd = _serialPort.ReceiveBytes(len, data, 0);
                    size = data[0];
                    if (size < 5)
                        continue;
                    break;
                }

                bool crcOk = false;
                do
                {
                    // Fills the bytes after the length byte. On a resync pass, len and size are
                    // changed so the read continues after the bytes already held.
                    while (offset < size)
                    {
                        offset += _serialPort.ReceiveBytes(size - offset, data, len + offset);
                    }
                    Array.Copy(data, data1, data[0] + 1);
                    while (true)
                    {
                        size = data1[0];
                        // The CRC runs over the length byte plus that many following bytes,
                        // trailing CRC included.
                        if (calcCrc(data1, (data1[0] + 1)) == 0)
                        {
                            crcOk = true;
                            break;
                        }
                        else
                        {
                            // On a failed check, the byte after the current length byte is tried
                            // as the next length. Example: data[0]=10 and data[1]=20. Since 20
                            // exceeds the 9 remaining bytes, the buffer shifts left by one, len
                            // becomes 10 and size 21-10=11. The outer loop then reads 11 more
                            // bytes into data[10..20] before checking again.
                            flag_size = data[1];
                            if (flag_size > (size - 1))
                            {
                                // the header is packet lenth, but fake, continue to find real one
                                len = data[0];
                                size = (flag_size + 1) - data[0];
                                Array.Copy(data, 1, data, 0, data[0]);
                                offset = 0;
                                break;
                            }
                            else
                            {
                                // The candidate frame fits in the bytes already held, so it is
                                // copied into data1, data is shifted left by one, and the CRC is
                                // retried without reading more.
                                Array.Copy(data, 1, data1, 0, flag_size + 1);
                                Array.Copy(data, 1, data, 0, data[0]);
                            }
                        }
                    }
                } while (!crcOk);
                // Copies the length byte and the size bytes after it; after a resync, data has
                // been shifted so it starts with the accepted frame.
                Array.Copy(data, m.data, size + 1);

                return 0;
            }
            catch (Exception e)
            {
                // The HRESULT picks the exception type: the value in ErrorCodeSocketIOException
                // becomes TimeoutException, and anything else is rethrown.
                uint errCode = (uint)Marshal.GetHRForException(e);
                if (ErrorCodeSocketIOException == errCode)
                {
                    throw new TimeoutException("Timeout");
                }
                else
                {
                    throw e;
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads a frame laid out as length, address, command, status and body. A four-byte window
        /// slides one byte at a time until the address is 0 or 0xFF, the command equals cmd and the
        /// status is 0. The body then fills m.data from index 4, so m.data[0..length] holds the
        /// whole frame. Progress is printed to the console.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private int ReceiveMessage_real(int timeout, Message m, int cmd)
        {
            int len = 4, len_ = 3, offset = 0;
            int length, addr, command, status;

            try
            {
                // Loops because ReceiveBytes may return fewer bytes than requested.
                while (offset < len)
                {
                    offset += _serialPort.ReceiveBytes(len - offset, m.data, offset);
                }
            }
            catch (Exception e)
            {
                uint errCode = (uint)Marshal.GetHRForException(e);
                if (ErrorCodeSocketIOException == errCode)
                {
                    throw new TimeoutException("Timeout");
                }
                else
                {
                    throw e;
                }
            }
            int i = 0;
            while (true)
            {
                length = m.data[0] & 0xFF;
                addr = m.data[1] & 0xFF;
                command = m.data[2] & 0xFF;
                status = m.data[3] & 0xFF;
                Console.WriteLine("len:" + length);
                Console.WriteLine("addr:" + addr);
                Console.WriteLine("cmd:" + command);
                Console.WriteLine("status:" + status);
                if (((addr == 0 || addr == 0xFF) && (command == cmd) && (status == 0)))
                    break;
                else
                {
                    Console.WriteLine("ReTry11111");
                    // Drops the oldest header byte and appends one new byte, so the header is
                    // searched one byte offset at a time.
                    Array.Copy(m.data, 1, m.data, 0, 3);
                    offset = _serialPort.ReceiveBytes(1, m.data, 3);
                    Console.Write("Receive22:");
                    for (int ii = 0; ii < 4; ii++)
                        Console.Write(m.data[ii].ToString("X2"));
                    Console.WriteLine("");
                }
            }

            Console.WriteLine("ReTry11111");

            try
            {
                // len_ starts at 3 because the address, command and status bytes already count
                // toward length, and each read lands at index len_+1. Example: length 10 reads 7
                // more bytes into m.data[4..10].
                while (len_ < length)
                {
                    len_ += _serialPort.ReceiveBytes(length - len_, m.data, len + len_ - 3);
                }
            }
            catch (Exception e)
            {
                uint errCode = (uint)Marshal.GetHRForException(e);
                if (ErrorCodeSocketIOException == errCode)
                {
                    throw new TimeoutException("Timeout");
                }
                else
                {
                    throw e;
                }
            }
            return 0;
        }


        /// <summary>
        /// Reads one 'Z'-framed reply into a 1024-byte scratch buffer and copies it to m.data from
        /// index 0. Layout: 'Z', four header bytes with the command echo at index 4, a big-endian
        /// data length at 5..6, the data from index 7, then two CRC bytes. Returns 0 when accepted.
        /// Returns -1, leaving m.data untouched, when the frame is too large for m.data or fails
        /// its CRC.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private int ReceiveMessage(int timeout, Message m)
        {
            int len = 1, offset = 0, recvd = 0;
            int status = 0;
            byte[] data = new byte[1024];
            int i = 0;
            // Hunts for the 'Z' header one byte at a time. A zero-byte read throws
            // TimeoutException, and so does the 50th non-'Z' byte within one call.
            while (true)
            {
                try
                {                   
                    recvd += _serialPort.ReceiveBytes(len - recvd, data, recvd);
                    if (recvd > 0)
                    {
                        if (data[0] == 'Z')
                        {
                            // After 'Z', the next eight bytes go into data[1..8]: four header
                            // bytes, two length bytes and the next two bytes. Those last two are
                            // data bytes, or the CRC when the data field is empty.
                            len = 8;
                            offset = 0;
                            while (offset < len)
                            {
                                offset += _serialPort.ReceiveBytes(len - offset, data, 1 + offset);
                            }
                        }
                        else
                        {
                            i++;
                            if (i < 50)
                            {
                                recvd = 0;
                                len = 1;
                                continue;
                            }
                            else
                                throw new TimeoutException("header error");

                        }
                    }
                    else
                    {
                        throw new TimeoutException("error");
                    }
                    // Here status holds the data length, not a status code, and the rest of the
                    // data is read from index 9. Example: a length of 3 gives a 12-byte frame,
                    // with data at 7..9 and CRC at 10..11.
                    status = (data[5] << 8) | data[6];
                    offset = 0;
                    while (offset < status)
                    {
                        offset += _serialPort.ReceiveBytes(status - offset, data, offset + 9);
                    }
                    break;
                }
                catch (Exception e)
                {
                    // Timeouts thrown inside the try, including the header ones, also pass through
                    // here. Only the HRESULT in ErrorCodeSocketIOException is mapped to a new
                    // TimeoutException; the others are rethrown.
                    uint errCode = (uint)Marshal.GetHRForException(e);
                    if (ErrorCodeSocketIOException == errCode)
                    {
                        throw new TimeoutException("Timeout");
                    }
                    else
                    {
                        throw e;
                    }
                }

            }
            // The raw frame is reported through OnTransport before any size or CRC check, so
            // rejected frames are reported too.
            OnTransport(false, new List<byte>(data).GetRange(0, status + 9).ToArray(), timeout);
            if (status + 9 > m.data.Length)
            {
                return -1;
            }
            // Replies echoing 0xFC or 0xFB are accepted without a CRC check.
            if (data[4] == 0xFC || data[4] == 0xFB)//设置读写器ip消息
            {
                System.Array.Copy(data, m.data, status + 9);
                return 0;
            }


            // The CRC covers everything between 'Z' and the two CRC bytes, that is, status+6 bytes
            // from index 1. Its two result bytes must equal the frame's last two bytes in order.
            byte[] dataSource = new byte[status + 9 - 3];
            int j = 0;
            System.Array.Copy(data, 1, dataSource, 0, status + 9 - 3);
            byte[] crc16 = CRC16Util.makeCrc16_1021(dataSource);

            if ((crc16[0] != data[status + 7]) || (crc16[1] != data[status + 8]))
            {
                return -1;
            }

            System.Array.Copy(data, m.data, status + 9);
            return 0;
        }

        /// <summary>
        /// Flushes pending input, sends m and reads one reply back into m. The ReceiveMessage
        /// result is dropped, so when a reply is rejected, m.data still holds the request bytes
        /// that the caller then inspects.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private Message SendTimeout(int timeout, Message m)
        {
            _serialPort.Flush();
            SendMessage(timeout, m);
            ReceiveMessage(timeout, m);
            return m;
        }

        /// <summary>
        /// Wraps the first writeIndex bytes of m as 'Z', the payload, then the two bytes from
        /// CRC16Util.makeCrc16_1021 over the payload, and sends the result; m is not changed. The
        /// frame is built in a 256-byte Message, so a payload longer than 253 bytes does not fit.
        /// Example: GetReaderInfo's six payload bytes go out as a nine-byte frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SendMessage(int timeout, Message m)
        {
            #region Analyze Right Compute
            byte[] calcMessages_1021 = new byte[m.writeIndex];
            Array.Copy(m.data, calcMessages_1021, m.writeIndex);

            byte[] crc16 = CRC16Util.makeCrc16_1021(calcMessages_1021);
            Message m_ = new Message();
            m_.setu8((byte)('Z'));
            Array.Copy(m.data, 0, m_.data, 1, m.writeIndex);
            // Array.Copy does not move the cursor, so writeIndex is advanced by hand before the
            // CRC bytes are appended after the payload.
            m_.writeIndex += m.writeIndex;
            m_.setu8(crc16[0]);
            m_.setu8(crc16[1]);
            int len = m_.writeIndex;
            _serialPort.SendBytes(len, m_.data, 0);
            OnTransport(true, new List<byte>(m_.data).GetRange(0, len).ToArray(), timeout);

            #endregion
        }

        /// <summary>
        /// Reads fixed offsets of a reply: the bytes at 7, 8 and 9 become MinPower, MaxPower and
        /// AntCount, and the caller fills in Region.
        /// </summary>
        private ReaderInfo ParseReaderInfo(Message m)
        {
            byte status = 4;
            int power = m.getu8at(7);
            int maxpower = m.getu8at(8);
            int antcount = m.getu8at(9);
            ReaderInfo info = new ReaderInfo();
            info.MinPower = power;
            info.MaxPower = maxpower;
            info.AntCount = antcount;
            return info;
        }

        /// <summary>
        /// Sends without a flush and reads one reply. region stays 0 unless the echo at index 4 is
        /// 0x04, in which case the byte at index 7 is used.
        /// </summary>
        private int GetRegion()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x04);
            m.setu8(0x00);
            m.setu8(0x00);
            SendMessage(timeout, m);
            int region = 0;
            ReceiveMessage(timeout, m);
            if (m.data[4] == 0x04)
                region = m.getu8at(7);
            Console.WriteLine("region:" + region);
            return region;
        }

        /// <summary>
        /// Retries when ReceiveMessage rejects a reply, flushing before each send. The counter is
        /// checked before sending, so the request goes out 11 times before ReaderCommException is
        /// thrown. Exceptions from the receive, such as timeouts, end the method at once.
        /// </summary>
        public override ReaderInfo GetReaderInfo()
        {
            int n = 0;
            while (true)
            {
                if (n > 10)
                    throw new ReaderCommException("获取读写器信息失败");
                Message m = new Message();
                m.setu8(0x00);
                m.setu8(0x01);
                m.setu8(0x01);
                m.setu8(0x00);
                m.setu8(0x00);
                m.setu8(0x00);
                _serialPort.Flush();
                SendMessage(timeout, m);
                int len1 = 0;
                int err = ReceiveMessage(timeout, m);
                if (err == -1)
                {
                    n++;
                    continue;
                }
                // The byte at index 4, where other methods check the command echo, is taken as the
                // status here and must be 0x00.
                m.readIndex = 4;
                int status = m.getu8();
                if (status != 0x00)
                {
                    throw new ReaderCommException("cmd error");
                }
                ReaderInfo info = ParseReaderInfo(m);
                // GetRegion is a second round trip on the same port, made after the info reply has
                // been parsed.
                info.Region = GetRegion();
                return info;
            }
            
        }

        /// <summary>
        /// Sends one (antenna number, power) pair per array element, numbering antennas from 1 in
        /// array order, with a length field of twice the count. Example: {30, 25} sends length 4
        /// and data 01 1E 02 19.
        /// </summary>
        public override void SetPortReadPower(int[] antPower)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);

            m.setu8(0x01);
            int len = antPower.Length;
            m.setu16(len * 2);
            for (int i = 0; i < len; i++)	//data field
            {
                m.setu8(i + 1);
                m.setu8(antPower[i]);
            }
            SendMessage(timeout, m);
            int n = 0;
            int n1;
            // Keeps reading until a frame echoing 0x01 arrives, with no attempt limit; only a
            // receive exception ends an unanswered wait.
            while (true)
            {
                n1 = ReceiveMessage(timeout,m);
                if (m.data[4] == 0x01)
                    break;
            }

            // Status 1, 2 and 3 at index 7 throw, while 0 and any other value return normally. A
            // rejected last receive also throws.
            if (n1 == 0)
            {
                int status = m.getu8at(7);
                if (status == 0x01)
                {
                    throw new ReaderCommException("端口参数读写器硬件不支持");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("功率参数读写器硬件不支持");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("保存失败");
                }
            }
            else
            {
                throw new ReaderCommException("设置失败");
            }
        }

        /// <summary>
        /// Only stored; Connect applies it to a closed port.
        /// </summary>
        public override void SetRate(int rate)
        {
            currentBaudRate = rate;
        }

        /// <summary>
        /// Payload: a header ending in 0x03, length 1, then the region's integer value as one byte.
        /// A non-zero status at index 7 throws.
        /// </summary>
        public override void SetRegion(Region region)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x03);
            m.setu16(0x01);
            m.setu8((int)region);
            SendTimeout(timeout, m);
            int status = m.getu8at(7);
            if (status != 0) throw new ReaderCommException("频段设置失败");
        }

        /// <summary>
        /// The value byte is inverted: true sends 0x00 and false sends 0x01. The third header byte
        /// here is 0x01 rather than 0x02.
        /// </summary>
        public override void SetBuzzer(bool value)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x01);
            m.setu8(0x1E);
            m.setu16(0x01);
            if (value)
                m.setu8(0x00);
            else
                m.setu8(0x01);
            SendTimeout(timeout, m);
            int status = m.getu8at(7);
            if (status != 0) throw new ReaderCommException("蜂鸣器设置失败");
        }

        /// <summary>
        /// Builds tag-value pairs: 01 01 always, then 02 q, 03 session and 04 target for each field
        /// that is not -1. The low length byte is then patched with the number of pair bytes.
        /// Example: q=4, session=-1, target=0 gives 01 01 02 04 04 00 and length 6.
        /// </summary>
        public override void SetProfile(BraneRio.Gen2.Protocol protocol)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x0B);
            m.setu16(0x00);
            int index = 0;
            m.setu8(0x01);
            m.setu8(0x01);
            index += 2;
            if (protocol.q != -1)
            {
                m.setu8(0x02);
                m.setu8(protocol.q);
                index += 2;
            }
            if (protocol.session != -1)
            {
                m.setu8(0x03);
                m.setu8(protocol.session);
                index += 2;
            }
            if (protocol.target != -1)
            {
                m.setu8(0x04);
                m.setu8(protocol.target);
                index += 2;
            }
            // The length was written as 00 00 before the pairs were known, so only its low byte at
            // index 5 is overwritten.
            m.data[5] = (byte)(index);
            SendTimeout(timeout, m);
            int status = m.getu8at(7);
            if (status != 0) throw new ReaderCommException("基带参数设置失败");
        }

        /// <summary>
        /// This request has no length field: the twelve address bytes follow the header directly.
        /// Because of its 0xFB echo, the reply is read without a CRC check.
        /// </summary>
        public override void SetIP(Ip_Info info)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0xFB);
            m.setu8(info.Ip1);
            m.setu8(info.Ip2);
            m.setu8(info.Ip3);
            m.setu8(info.Ip4);
            // Each group is range-checked after it is written into m. Nothing is sent until
            // SendTimeout, so a value above 255 throws before anything reaches the port. Negative
            // values pass the check, and setu8 keeps their low eight bits.
            if (info.Ip1 > 255 || info.Ip2 > 255 || info.Ip3 > 255 || info.Ip4 > 255)
                throw new ReaderCommException("ip字段范围0~255");
            m.setu8(info.Mask1);
            m.setu8(info.Mask2);
            m.setu8(info.Mask3);
            m.setu8(info.Mask4);
            if (info.Mask1 > 255 || info.Mask2 > 255 || info.Mask3 > 255 || info.Mask4 > 255)
                throw new ReaderCommException("ip字段范围0~255");
            m.setu8(info.Gate1);
            m.setu8(info.Gate2);
            m.setu8(info.Gate3);
            m.setu8(info.Gate4);
            if (info.Gate1 > 255 || info.Gate2 > 255 || info.Gate3 > 255 || info.Gate4 > 255)
                throw new ReaderCommException("ip字段范围0~255");
            SendTimeout(timeout, m);
            // A reply with any other echo returns without error; only a 0xFB reply with non-zero
            // status at index 7 throws.
            if (m.data[4] == 0xFB)
            {
                m.readIndex = 7;
                int status = m.getu8();
                if (status != 0)
                {
                    throw new ReaderCommException("ip设置失败");
                }
            }
        }

        /// <summary>
        /// Returns null unless the reply echoes 0x0C with a non-zero length. The four data bytes
        /// are read in order but passed to the Protocol constructor as first, third, second,
        /// fourth.
        /// </summary>
        public override Gen2.Protocol GetProfile()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x0C);
            m.setu16(0x00);
            SendTimeout(timeout, m);

            if (m.data[4] == 0x0C)
            {
                m.readIndex = 5;
                int paramLen = m.getu16();
                if (paramLen != 0)
                {
                    int id = m.getu8();
                    int ant = m.getu8();
                    int paramID = m.getu8();
                    int status = m.getu8();
                    Gen2.Protocol protocol = new Gen2.Protocol(id,paramID,ant,status);
                    return protocol;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads length/2 (antenna, power) pairs from index 7 and keeps only the power bytes, so
        /// the array follows reply order rather than antenna number. Example: length 4 with data 01
        /// 1E 02 19 returns {30, 25}. Any echo other than 0x02 throws.
        /// </summary>
        public override int[] GetPortReadPower()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x02);
            m.setu16(0x00);
            SendTimeout(timeout, m);

            int status = m.getu8at(4);
            if (status == 0x02)
            {
                m.readIndex = 5;
                int powerLen = m.getu16();
                int lenOfAnt = powerLen / 2;
                int[] power = new int[lenOfAnt];
                for (int i = 0; i < lenOfAnt; i++)
                {
                    int index = m.getu8();
                    power[i] = m.getu8();
                }
                return power;
            }
            else
                throw new ReaderCommException("功率获取失败");
        }


        /// <summary>
        /// Decodes one tag frame from index 5: data length, EPC length and bytes, PC and antenna,
        /// then a run of id-tagged fields up to the CRC. Raises OnTagRead for every tag when mode
        /// is 0, otherwise only for tags that carried read data.
        /// </summary>
        private void TagDataParse(Message m, int mode)
        {
            m.readIndex = 5;
            // Adding 9 gives the whole frame length, counting 'Z', header, length bytes and CRC.
            // Example: a data length of 20 gives 29, and the loop below stops once readIndex
            // reaches 27, the first CRC byte.
            int sumDataLen = m.getu16() + 9;
            int epcLen = m.getu16();//8
            byte[] epc = new byte[epcLen];
            m.getbytes(epc, epcLen);
            int pc = m.getu16();
            int antID = m.getu8();

            TagData tagdata = new TagData();
            tagdata.EpcBytes = epc;
            tagdata.EpcLen = epcLen;
            tagdata.Ant = antID;
            tagdata.Pc = pc;
            while (true)
            {
                int readId = m.getu8();
                // Ids 3, 4 and 5 all store into Data, so the last one present wins, while 6, 7,
                // 0x11 and 0x12 are consumed and discarded. An unknown id consumes only its id
                // byte, so the next byte is read as another id.
                switch (readId)
                {
                    case 1:
                        {
                            int rssi = m.getu8();
                            tagdata.Rssi = rssi;
                            break;
                        }

                    case 2:
                        {
                            int valStatus = m.getu8();
                            tagdata.Status = valStatus;
                            break;
                        }

                    case 3:
                        {
                            int readDataLen = m.getu16();
                            byte[] data = new byte[readDataLen];
                            m.getbytes(data, readDataLen);
                            tagdata.Data = data;
                            break;
                        }

                    case 4:
                        {
                            int tidLen = m.getu16();
                            byte[] tidData = new byte[tidLen];
                            m.getbytes(tidData, tidLen);
                            tagdata.Data = tidData;
                            break;

                        }

                    case 5:
                        {
                            int userDataLen = m.getu16();
                            byte[] userData = new byte[userDataLen];
                            m.getbytes(userData, userDataLen);
                            tagdata.Data = userData;
                            break;
                        }
                    case 6:
                        {
                            int readCount = m.getu8();
                            break;
                        }
                    case 7:
                        {
                            int startTime = m.getu32();
                            int lastTime = m.getu32();
                            break;
                        }
                    case 8:
                        {
                            int frequence = m.getu32();
                            tagdata.Fre = frequence;
                            break;
                        }
                    case 9:
                        {
                            int phase = m.getu8();
                            tagdata.Phase = phase;
                            break;
                        }
                    case 0x11:
                        {
                            int readerTemp = m.getu16();
                            break;
                        }
                    case 0x12:
                        {
                            int productType = m.getu16();
                            break;
                        }
                }
                // Tested after each field, so the loop ends once the cursor reaches or passes the
                // first CRC byte.
                if (m.readIndex >= (sumDataLen - 2))
                {
                    break;
                }
            }//while
            if (mode == 0)
                OnTagRead(tagdata);
            else
            {
                if (tagdata.Data != null)
                    OnTagRead(tagdata);
            }

        }

        /// <summary>
        /// Starts an inventory and passes tag frames to TagDataParse until an end frame or another
        /// frame type arrives. The payload is 00 01 02 10, a length, the antenna value as four
        /// bytes, 0x00 and an optional filter block. Example: without a filter, writeIndex ends at
        /// 11, so the length byte becomes 5.
        /// </summary>
        public override void Inventry(int ant, Gen2.Select filter)
        {
            Message m = new Message(1024);
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x10);
            m.setu16(0x00);
            m.setu32(ant);
            m.setu8(0x00);

            // Filter block: id 0x01, then a length of 4 plus the mask size, covering bank (1
            // byte), address (2) and bit length (1), then the mask bytes. Example: a 12-byte mask
            // gives length 16.
            if (filter != null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(4 + filter.maskData.Length);

                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
            // Patches only the low length byte, so the data part must stay under 256 bytes.
            m.data[5] = (byte)(m.writeIndex - 6);
            SendMessage(timeout, m);
            // Reads replies until one echoes 0x10, with no attempt limit; frames with other echoes
            // are dropped.
            do
            {
                ReceiveMessage(timeout, m);
            } while (m.data[4] != 0x10);
            if (m.data[4] == 0x10)
            {
                // The status at index 7 is checked against 1 to 6, each throwing
                // ReaderCommException; any other value continues into the frame loop.
                int status = m.data[7];//0x10
                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("tid读取参数错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("用户区读取参数错误");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("保留区读取参数错误");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("其它参数错误");
                }

                // Each ReceiveMessage call takes and releases the instance lock, so Inventry_stop
                // from another thread can send between receives. A rejected frame (-1) only prints
                // a marker line, and the loop keeps going.
                do
                {
                    if (ReceiveMessage(timeout, m) == 0)
                    {
                        int len = m.getu8at(3);
                        // These header bytes match the stop request's (0x02, 0xFF), so such frames
                        // are skipped.
                        if ((m.data[3] == 2) && (m.data[4] == 0xFF))
                        {
                            continue;
                        }
                        // 0x12 with 0x00 is a tag frame, 0x12 with 0x02 is skipped, and 0x12 with
                        // 0x01 ends the loop.
                        if ((m.data[3] == 0x12) && (m.data[4] == 0x00))//一帧完整数据完成
                        {
                            TagDataParse(m, 0);//标签数据解析
                        }
                        else if ((m.data[3] == 0x12) && (m.data[4] == 0x02))
                        {
                            continue;
                        }
                
                        else if ((m.data[3] == 0x12) && (m.data[4] == 1))//查询结束
                        {
                            break;
                        }
                        else
                        {
                            // Any other frame ends the inventory; only a status of 0x02 at index 7
                            // is reported through OnReadException first.
                            m.readIndex = 7;
                            int status1 = m.getu8();
                            if (status1 == 0x02)
                            {
                                OnReadException(new ReaderCodeException("硬件故障导致读卡中断", status1));
                            }
                            break;
                        }
                    }
                    else
                    {
                        Console.WriteLine("*********************************************************************************");
                    }
                } while (true);
            }
        }

        /// <summary>
        /// Sends the 0xFF request with an empty data field and waits for no reply. A running
        /// inventory loop skips the 0x02/0xFF frame that matches it.
        /// </summary>
        public override void Inventry_stop()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0xFF);
            m.setu16(0x00);
            SendMessage(timeout, m);
        }

        /// <summary>
        /// Like Inventry, but appends a read block for the bank in embed and reports only tags
        /// whose frame carried read data. EPC adds no block. TID sends 02, 00 and the length; USER
        /// and RESERVED send 03 or 04, a 16-bit address and the length. Each of these three also
        /// adds 05 and the four-byte password.
        /// </summary>
        public override void Inventry_mix(int ant, Gen2.EmbedTagOp embed, Gen2.Select filter)
        {
            if (embed == null) throw new ReaderCommException("Gen2.EmbedTagOp不能为空");
            Message m = new Message(1024);
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x10);
            m.setu16(0x00);
            m.setu32(ant);
            m.setu8(0x00);

            if (filter != null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(4 + filter.maskData.Length);

                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
            if (embed != null)
            {
                // The bank decides which read block follows; an EPC bank or any bank not listed
                // adds nothing.
                if (Gen2.Bank.EPC == (embed.bank))
                {
                }
                else if (Gen2.Bank.TID == (embed.bank))
                {
                    m.setu8(0x02);
                    m.setu8(0x00);
                    m.setu8(embed.readLen);

                    m.setu8(0x05);
                    m.setu32(embed.passWord);
                }
                else if (Gen2.Bank.USER == (embed.bank))
                {
                    m.setu8(0x03);
                    m.setu16(embed.readAdr);
                    m.setu8(embed.readLen);
                    m.setu8(0x05);
                    m.setu32(embed.passWord);

                }
                else if (embed.bank == Gen2.Bank.RESERVED)
                {
                    m.setu8(0x04);
                    m.setu16(embed.readAdr);
                    m.setu8(embed.readLen);
                    m.setu8(0x05);
                    m.setu32(embed.passWord);
                }
            }
            m.data[5] = (byte)(m.writeIndex - 6);
            // Unlike Inventry, this reads a single reply through SendTimeout; if its echo is not
            // 0x10, the method returns without error or tag events.
            SendTimeout(timeout, m);
            if (m.data[4] == 0x10)
            {
                // Same status mapping as Inventry; a throw here means no tag frames are read.
                int status = m.data[7];//0x10
                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("tid读取参数错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("用户区读取参数错误");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("保留区读取参数错误");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("其它参数错误");
                }

                while (true)
                {

                    // Timeouts and other receive exceptions leave this loop by propagating to the
                    // caller.
                    ReceiveMessage(timeout, m);
                    if ((m.data[3] == 2) && (m.data[4] == 0xFF))
                    {
                        continue;
                    }
                    else
                    {
                        int len = m.getu8at(3);
                        if ((m.data[3] == 0x12) && (m.data[4] == 0x00))//一帧完整数据完成
                        {
                            // Mode 1 makes TagDataParse drop tags that have no Data field.
                            TagDataParse(m, 1);//标签数据解析
                        }
                        else if ((m.data[3] == 0x12) && (m.data[4] == 0x02))
                        {
                            continue;
                        }

                        else if ((m.data[3] == 0x12) && (m.data[4] == 1))//查询结束
                        {
                            break;
                        }
                        else
                        {
                            m.readIndex = 7;
                            int status1 = m.getu8();
                            if (status1 == 0x02)
                            {
                                OnReadException(new ReaderCodeException("硬件故障导致读卡中断", status1));
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs an inventory with the same read block as Inventry_mix and returns the first read
        /// data found, or the EPC bytes for the EPC bank. Returns null if no tag frame arrives or
        /// the first reply does not echo 0x10. A null readData throws before anything is sent.
        /// </summary>
        public override byte[] ReadSingleTag(int ant, BraneRio.Gen2.ReadData readData, BraneRio.Gen2.Select filter)
        {
            if (readData == null) throw new ReaderCommException("ReadData不能为null");
            byte[] ret = null;
            Message m = new Message(1024);
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x10);
            m.setu16(0x00);
            m.setu32(ant);
            m.setu8(0x00);            
            if (filter!=null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(4 + filter.maskData.Length);

                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
          if (readData != null)
            {
                // Same read block as Inventry_mix, built from readData's bank, word pointer,
                // length and password.
                if (Gen2.Bank.EPC == (readData.bank))
                {
                }
                else if (Gen2.Bank.TID == (readData.bank))
                {
                    m.setu8(0x02);
                    m.setu8(0x00);
                    m.setu8(readData.len);

                    m.setu8(0x05);
                    m.setu32(readData.password);
                }
                else if (Gen2.Bank.USER == (readData.bank))
                {
                    m.setu8(0x03);
                    m.setu16(readData.wordPtr);
                    m.setu8(readData.len);
                    m.setu8(0x05);
                    m.setu32(readData.password);

                }
                else if (readData.bank == Gen2.Bank.RESERVED)
                {
                    m.setu8(0x04);
                    m.setu16(readData.wordPtr);
                    m.setu8(readData.len);
                    m.setu8(0x05);
                    m.setu32(readData.password);
                }
            }
            m.data[5] = (byte)(m.writeIndex - 6);
            SendTimeout(timeout, m);
            if (m.data[4] == 0x10)
            {
                int status = m.data[7];//0x10
                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("tid读取参数错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("用户区读取参数错误");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("保留区读取参数错误");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("其它参数错误");
                }
                while (true)
                {
                    ReceiveMessage(timeout, m);
                    if ((m.data[3] == 2) && (m.data[4] == 0xFF))
                    {
                        continue;
                    }
                    else
                    {
                        int len = m.getu8at(3);
                        if ((m.data[3] == 0x12) && (m.data[4] == 0x00))//一帧完整数据完成
                        {
                            // Parsed inline in the same way as TagDataParse, but no tag event is
                            // raised, and the first Data field seen across frames is kept in ret.
                            m.readIndex = 5;
                            int sumDataLen = m.getu16() + 9;
                            int epcLen = m.getu16();//8
                            byte[] epc = new byte[epcLen];
                            m.getbytes(epc, epcLen);
                            int pc = m.getu16();
                            int antID = m.getu8();

                            TagData tagdata = new TagData();
                            tagdata.EpcBytes = epc;
                            tagdata.EpcLen = epcLen;
                            tagdata.Ant = antID;
                            tagdata.Pc = pc;
                            while (true)
                            {
                                int readId = m.getu8();
                                switch (readId)
                                {
                                    case 1:
                                        {
                                            int rssi = m.getu8();
                                            tagdata.Rssi = rssi;
                                            break;
                                        }

                                    case 2:
                                        {
                                            int valStatus = m.getu8();
                                            tagdata.Status = valStatus;
                                            break;
                                        }

                                    case 3:
                                        {
                                            int readDataLen = m.getu16();
                                            byte[] data = new byte[readDataLen];
                                            m.getbytes(data, readDataLen);
                                            tagdata.Data = data;
                                            if (ret == null)
                                                ret = data;
                                            break;
                                        }

                                    case 4:
                                        {
                                            int tidLen = m.getu16();
                                            byte[] tidData = new byte[tidLen];
                                            m.getbytes(tidData, tidLen);
                                            tagdata.Data = tidData;
                                            if (ret == null)
                                                ret = tidData;
                                            break;

                                        }

                                    case 5:
                                        {
                                            int userDataLen = m.getu16();
                                            byte[] userData = new byte[userDataLen];
                                            m.getbytes(userData, userDataLen);
                                            tagdata.Data = userData;
                                            if (ret == null)
                                                ret = userData;
                                            break;
                                        }
                                    case 6:
                                        {
                                            int readCount = m.getu8();
                                            break;
                                        }
                                    case 7:
                                        {
                                            int startTime = m.getu32();
                                            int lastTime = m.getu32();
                                            break;
                                        }
                                    case 8:
                                        {
                                            int frequence = m.getu32();
                                            tagdata.Fre = frequence;
                                            break;
                                        }
                                    case 9:
                                        {
                                            int phase = m.getu8();
                                            tagdata.Phase = phase;
                                            break;
                                        }
                                    case 0x11:
                                        {
                                            int readerTemp = m.getu16();
                                            break;
                                        }
                                    case 0x12:
                                        {
                                            int productType = m.getu16();
                                            break;
                                        }
                                }
                                if (m.readIndex >= (sumDataLen - 2))
                                {
                                    break;
                                }
                            }//while
                            // For the EPC bank, ret is replaced by each tag frame's EPC, so the
                            // last tag before the end frame wins; other banks keep the first data
                            // found.
                            if (Gen2.Bank.EPC == (readData.bank))
                                ret = tagdata.EpcBytes;

                            // A stop is requested after every tag frame, and the loop keeps
                            // reading until the end frame or another frame type arrives.
                            Inventry_stop();
                        }
                        else if ((m.data[3] == 0x12) && (m.data[4] == 0x02))
                        {
                            continue;
                        }

                        else if ((m.data[3] == 0x12) && (m.data[4] == 1))//查询结束
                        {
                            break;
                        }
                        else
                        {
                            m.readIndex = 7;
                            int status1 = m.getu8();
                            if (status1 == 0x02)
                            {
                                // Here a status of 0x02 throws instead of raising OnReadException.
                                throw new ReaderCommException("硬件故障导致读卡中断");
                            }
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes words to a tag bank; the length check uses integer division, so 8 data bytes
        /// require wordLen 4. Payload: 0x11 header, antenna (4 bytes), bank, word pointer (2), byte
        /// count (2), the data, an optional filter block, then 0x02 and the four-byte access
        /// password.
        /// </summary>
        public override void WriteMemory(int ant, Gen2.WriteData writeData, Gen2.Select filter)
        {
            if (writeData == null) throw new ReaderCommException("writeData不能为null");
            if (writeData.wordLen != (writeData.data.Length / 2)) throw new ReaderCommException("传入长度与实际数据不符");
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x11);
            m.setu16(0x00);
            m.setu32(ant);

            m.setu8((int)writeData.bank);
            m.setu16(writeData.wordPtr);
            m.setu16(writeData.wordLen * 2);
            m.setbytes(writeData.data);
            if (filter != null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(filter.maskData.Length + 4);
                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
            m.setu8(0x02);
            m.setu32(writeData.accessPassword);
            m.data[5] = (byte)(m.writeIndex - 6);
            SendMessage(timeout, m);
            // Up to four replies are read looking for echo 0x11; if none arrives, the method
            // throws instead of returning.
            for (int i = 0; i < 4; i++)
            {
                ReceiveMessage(timeout, m);
                if (m.data[4] == 0x11)
                {
                    break;
                }
            }

            if (m.data[4] == 0x11)
            {
                // Status 1 through 0x0B each map to a ReaderCommException; 0 and any other value
                // return normally.
                int status = m.data[7];

                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("写入参数错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("CRC校验错误");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("功率不足");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("数据区溢出");
                }
                if (status == 0x07)
                {
                    throw new ReaderCommException("数据区被锁定");
                }
                if (status == 0x08)
                {
                    throw new ReaderCommException("访问密码错误");
                }
                if (status == 0x09)
                {
                    throw new ReaderCommException("其它标签错误");
                }
                if (status == 0x0A)
                {
                    throw new ReaderCommException("标签丢失");
                }
                if (status == 0x0B)
                {
                    throw new ReaderCommException("发送指令错误");
                }
            }
            else
            {
                throw new ReaderCommException("写入异常");
            }
        }

        /// <summary>
        /// The kill password is sent as four bytes right after the antenna, with no id byte,
        /// followed by an optional filter. A single reply is read, and if its echo is not 0x13 the
        /// method returns without error. Statuses 1 to 8 throw.
        /// </summary>
        public override void KillTag(int ant, int killPassword, Gen2.Select filter)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x13);
            m.setu16(0x00);
            m.setu32(ant);
            m.setu32(killPassword);
            if (filter != null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(filter.maskData.Length + 4);
                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
            m.data[5] = (byte)(m.writeIndex - 6);
            SendTimeout(timeout, m);
            if (m.data[4] == 0x13)
            {
                int status = m.data[7];

                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("CRC校验错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("功率不足");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("灭活密码错误");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("其它标签错误");
                }
                if (status == 0x07)
                {
                    throw new ReaderCommException("标签丢失");
                }
                if (status == 0x08)
                {
                    throw new ReaderCommException("发送指令错误");
                }
            }
        }

        /// <summary>
        /// Sends bank and action as single bytes, an optional filter, then 0x02 and the access
        /// password. Up to four replies are searched for echo 0x12, and if none arrives the method
        /// returns silently. Statuses 1 to 0x0B throw.
        /// </summary>
        public override void LockTag(int ant, Gen2.LockBank bank, Gen2.LockType action, int accessPassword, Gen2.Select filter)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x12);
            m.setu16(0x00);
            m.setu32(ant);
            m.setu8((int)bank);
            m.setu8((int)action);
            if (filter != null)//独立掩蔽字
            {
                m.setu8(0x01);
                m.setu16(filter.maskData.Length + 4);
                m.setu8((int)filter.bank);
                m.setu16((int)filter.maskAdr);
                m.setu8((int)filter.maskLen);
                m.setbytes(filter.maskData);

            }
            m.setu8(0x02);
            m.setu32(accessPassword);
            m.data[5] = (byte)(m.writeIndex - 6);
            SendMessage(timeout, m);
            for (int i = 0; i < 4; i++)
            {
                ReceiveMessage(timeout, m);
                if (m.data[4] == 0x12)
                {
                    break;
                }
            }

            if (m.data[4] == 0x12)
            {
                int status = m.data[7];

                if (status == 0x01)
                {
                    throw new ReaderCommException("天线端口参数错误");
                }
                if (status == 0x02)
                {
                    throw new ReaderCommException("选择读取参数错误");
                }
                if (status == 0x03)
                {
                    throw new ReaderCommException("锁参数错误");
                }
                if (status == 0x04)
                {
                    throw new ReaderCommException("CRC校验错误");
                }
                if (status == 0x05)
                {
                    throw new ReaderCommException("功率不足");
                }
                if (status == 0x06)
                {
                    throw new ReaderCommException("数据区溢出");
                }
                if (status == 0x07)
                {
                    throw new ReaderCommException("数据区被锁定");
                }
                if (status == 0x08)
                {
                    throw new ReaderCommException("访问密码错误");
                }
                if (status == 0x09)
                {
                    throw new ReaderCommException("其它标签错误");
                }
                if (status == 0x0A)
                {
                    throw new ReaderCommException("标签丢失");
                }
                if (status == 0x0B)
                {
                    throw new ReaderCommException("发送指令错误");
                }
            }
        }

        #region 
        /// <summary>
        /// Sends an eight-byte raw command over the TCP transport, with no 'Z' frame or CRC and no
        /// reply read. A SerialTransportNative transport is refused, and the TCP transport is
        /// opened on first use. setu8 truncates high and time to one byte each.
        /// </summary>
        public override void SetGPO(int id, int high, int time)
        {
            if (_serialPort is SerialTransportNative)
                throw new ReaderCommException("串口连接不支持此功能");
            if (transportTCP == null)
            {
                gpio_init();
            }
            int gpoID = id;
            Message m = new Message();
            m.setu8(0x07);
            m.setu8(0xFF);
            m.setu8(0xB2);
            m.setu8(gpoID);
            m.setu8(high);
            m.setu8(time);
            m.setu8(0);
            m.setu8(0);
            transportTCP.SendBytes(m.writeIndex,m.data, 0);
        }

        /// <summary>
        /// Returns at once if a listener thread exists. Otherwise it opens the TCP transport if
        /// needed, sets isGpi before starting so the loop does not exit at once, and runs Recive on
        /// a background thread, which does not keep the process alive.
        /// </summary>
        public override void Gpi_Listeners_start()
        {
            if (gpio_thread != null)
                return;
            if (_serialPort is SerialTransportNative)
                throw new ReaderCommException("串口连接不支持此功能");
            if (transportTCP == null)
            {
                gpio_init();
            }
            isGpi = true;

            gpio_thread = new System.Threading.Thread(Recive);
            gpio_thread.IsBackground = true;
            gpio_thread.Start();
        }

        /// <summary>
        /// Clears the flag, aborts the thread and waits a fixed 300 ms rather than until the thread
        /// has ended, then closes the TCP transport; all exceptions are swallowed.
        /// </summary>
        public override void Gpi_Listeners_stop()
        {
            try
            {
                if (gpio_thread != null)
                {
                    try
                    {

                        isGpi = false; gpio_thread.Abort();
                        System.Threading.Thread.Sleep(300);
                        isGpi = false;
                        gpio_thread = null;
                    }
                    catch (Exception)
                    {

                    }
                }
                if (transportTCP != null)
                {
                    transportTCP.Shutdown();
                    transportTCP = null;
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Listener loop: reads fixed seven-byte records from the TCP transport, takes byte 3 as
        /// the pin id and byte 4 as its level, and raises OnReadGpio for any id other than 0.
        /// </summary>
        private void Recive()
        {
            Gpio_Pin pin = null;
            int a = 0;
            try
            {
                while (isGpi)
                {
                    byte[] data = new byte[256];
                    int size = transportTCP.ReceiveBytes(7, data, 0);
                    // Completes partial reads in place. A zero-byte read at any point sets size to
                    // 0, which ends the listener. Example: a first read of 3 bytes is followed by
                    // a read of 4 into data[3..6].
                    while (size > 0 && size < 7)
                    {
                        int more = transportTCP.ReceiveBytes(7 - size, data, size);
                        size = more == 0 ? 0 : size + more;
                    }
                    if (size == 0)
                    {
                        break;
                    }
                    a++;

                    pin = new Gpio_Pin();
                    pin.Id = data[3];

                    pin.High = data[4];
                    if (pin.Id != 0)
                        OnReadGpio(pin);
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                // The runtime raises ThreadAbortException again at the end of this catch, so the
                // reset of gpio_thread below is skipped on abort.
                isGpi = false;
                System.Console.WriteLine("gpi 线程退出");
            }
            catch (Exception ex)
            {
                isGpi = false;
                // Any other failure stops the loop and is reported through OnReadException.
                OnReadException(new ReaderException(ex.Message));

            }
            // Reached on a normal exit or a non-abort exception, letting Gpi_Listeners_start
            // create a new listener later.
            gpio_thread = null;
        }

        /// <summary>
        /// Sends one raw chunk as 0xFF, a length byte from data.Length, 0x0D, then length bytes
        /// from offset, and does a single read of up to 256 bytes. Returns 0 only when the reply
        /// has 0x0D at index 2 and 0x00 at index 3; a zero-byte read or any other reply gives -1.
        /// FirmWare_Update passes whole chunks, so data.Length and length match there.
        /// </summary>
        private int writeFlash(int length, byte[] data, int offset)
        {
            List<byte> cmd = new List<byte>();
            int len = data.Length;
            cmd.Add(0xFF);
            cmd.Add((byte)len);
            cmd.Add(0x0D);
            byte[] data2 = new byte[length];
            Array.Copy(data, offset, data2, 0, length);
            cmd.AddRange(data2);
            byte[] recv = new byte[256];
            _serialPort.SendBytes(cmd.ToArray().Length, cmd.ToArray(), 0);
            int recvsize = _serialPort.ReceiveBytes(256, recv, 0);

            if (recvsize == 0) return -1;
            for (int i = 0; i < recvsize; i++)
                Console.Write(" " + recv[i]);
            Console.WriteLine();
            if (recv[2] == 0x0D && recv[3] == 0x00)
                return 0;
            return -1;
        }
        /// <summary>
        /// Streams the file in 240-byte chunks through writeFlash and stops at the first failure
        /// with ArgumentException. The remaining length starts from FileInfo and drops by each
        /// chunk's size. Example: a 500-byte file goes out as 240, 240 and 20 bytes. An empty read
        /// before that length is used up also throws.
        /// </summary>
        public override void FirmWare_Update(string firmwarePath)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(firmwarePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (System.IO.BinaryReader binReader = new System.IO.BinaryReader(stream))//这里也是文件流打开的文件
            {
                System.IO.FileInfo f = new System.IO.FileInfo(firmwarePath);
                long inputFileLength = f.Length;

                int result = 0;
                uint sum = 0;
                while (inputFileLength > 0)
                {
                    byte[] bytes = binReader.ReadBytes(240);
                    if (bytes.Length == 0)
                        throw new ArgumentException("Firmware _stream too short.  Ran out of data before reaching declared length.");
                    result = this.writeFlash(bytes.Length, bytes, 0);

                    if (result < 0)
                        throw new ArgumentException("升级失败");
                    sum += (uint)bytes.Length;
                    inputFileLength -= (uint)bytes.Length;
                }
            }
        }

        #endregion       

        #region GET/SET NET
        /// <summary>
        /// The request has no length field. The reply is accepted only when bytes 3 and 4 are 0x02
        /// and 0xFC, and its twelve bytes from index 7 fill address, mask and gateway in order;
        /// otherwise null is returned. As a 0xFC reply, it skips the CRC check in ReceiveMessage.
        /// </summary>
        public override Ip_Info GetIp()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0xFC);

            SendTimeout(timeout, m);
            if (m.data[3] == 0x02 && m.data[4] == 0xFC)
            {
                m.readIndex = 7;
                Ip_Info info = new Ip_Info();
                info.Ip1 = m.getu8();
                info.Ip2 = m.getu8();
                info.Ip3 = m.getu8();
                info.Ip4 = m.getu8();

                info.Mask1 = m.getu8();
                info.Mask2 = m.getu8();
                info.Mask3 = m.getu8();
                info.Mask4 = m.getu8();

                info.Gate1 = m.getu8();
                info.Gate2 = m.getu8();
                info.Gate3 = m.getu8();
                info.Gate4 = m.getu8();
                return info;
            }
            return null;
        }
        #endregion

        #region 停留时间
        /// <summary>
        /// Sends a three-byte data field: id 0x01 and the time as a big-endian 16-bit value. So 200
        /// goes out as 01 00 C8, and values above 65535 lose their high bits. A non-zero status at
        /// index 7 throws.
        /// </summary>
        public override void SetScanTime(int time)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0xE0);
            m.setu16(0x03);
            m.setu8(0x01);
            m.setu16(time);

            SendTimeout(timeout, m);
            int status = m.getu8at(7);
            if (status != 0) throw new ReaderCommException("最大停留时间设置失败");
        }

        /// <summary>
        /// Returns the 16-bit value after id 0x01 in a 0xE1 reply. Any other reply, an empty data
        /// field or another id gives 0, which cannot be told apart from a stored time of 0.
        /// </summary>
        public override int GetScanTime()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0xE1);
            m.setu16(0x00);

            SendTimeout(timeout, m);
            if (m.data[4] == 0xE1)
            {
                m.readIndex = 5;
                int paramLen = m.getu16();
                if (paramLen != 0)
                {
                    int id = m.getu8();//参数ID
                    if (id == 0x01)
                    {
                        int scanTime = m.getu16();
                        return scanTime;
                    }
                }
            }
            return 0;
        }
        #endregion

        #region 获取回损
        /// <summary>
        /// Reads up to five replies looking for echo 0x05 with a non-empty data field and returns
        /// its first two bytes; returns null if none matches.
        /// </summary>
        public override int[] CheckAntReturnLoss()
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x05);
            m.setu16(0x00);
            SendMessage(timeout, m);
            int n = 0;
            while (n < 5)
            {
                ReceiveMessage(timeout, m);
                if (m.data[4] == 0x05)
                {
                    m.readIndex = 5;
                    int paramLen = m.getu16();
                    if (paramLen != 0)
                    {
                        int ret1 = m.getu8();
                        int ret2 = m.getu8();
                        int[] ret = new int[2];
                        ret[0] = ret1;
                        ret[1] = ret2;
                        return ret;
                    }
                }
                n++;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Payload: a header ending in 0x00, length 5, the antenna value as four bytes and a
        /// trailing 0x00. A non-zero status at index 7 throws.
        /// </summary>
        public override void openRFID(int ant)
        {
            Message m = new Message();
            m.setu8(0x00);
            m.setu8(0x01);
            m.setu8(0x02);
            m.setu8(0x00);
            m.setu16(0x05);
            m.setu32(ant);
            m.setu8(0x00);
            SendTimeout(timeout, m);
            int status = m.getu8at(7);
            if (status != 0) throw new ReaderCommException("射频设置失败");
        }
    }
}
