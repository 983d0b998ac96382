/*
 * Carries the reader's bytes over TCP. open() connects a new TcpClient to PortName on TcpPort and
 * keeps its NetworkStream, which SendBytes, ReceiveBytes and Flush then use. The constructor sets
 * only the host, so TcpPort has to be set before open(). BaudRate is only stored, since a TCP link
 * has none. Shutdown drops the client and stream, so open() can be called again to reconnect.
 */
using System;
using System.Net.Sockets;

namespace BraneRio
{
    /// <summary>
    /// Byte link to a reader over TCP. open() connects to PortName:TcpPort.
    /// </summary>
    public class SerialTransportTCP : SerialTransport
    {
        private TcpClient client = null;
        private NetworkStream stream = null;
        private string portName;
        private int tcpPort;
        /// <summary>
        /// Kept only so the BaudRate property has something to return.
        /// </summary>
        private int baudRate;
        private int readTimeout;
        private int writeTimeout;

        public SerialTransportTCP(string host)
        {
            portName = host;
        }

        /// <summary>
        /// Registered by SReader.Create for scheme "tcp": the reader is the URI's host.
        /// </summary>
        public static SReader CreateSerialReader(string uriString)
        {
            string host = new Uri(uriString).Host;
            // The URI's host serves both as the name given to SerialReader and as the address the
            // transport connects to.
            return new SerialReader(host, new SerialTransportTCP(host));
        }

        public override void open()
        {
            client = new TcpClient();
            // Connect resolves the host name and blocks until the connection is made or a
            // SocketException is thrown.
            client.Connect(portName, tcpPort);
            stream = client.GetStream();
        }

        public override void SendBytes(int length, byte[] message, int offset)
        {
            stream.Write(message, offset, length);
        }

        public override int ReceiveBytes(int length, byte[] messageSpace, int offset)
        {
            // Can return fewer bytes than asked for, and returns 0 once the reader has closed the
            // connection.
            return stream.Read(messageSpace, offset, length);
        }

        public override int TcpPort
        {
            get { return tcpPort; }
            set { tcpPort = value; }
        }

        public override int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public override bool IsOpen
        {
            // TcpClient.Connected reflects the socket state as of the last I/O operation, not a
            // fresh check of the link.
            get { return client != null && client.Connected; }
        }

        public override int ReadTimeout
        {
            get { return readTimeout; }
            set
            {
                readTimeout = value;
                // Passed to the stream only once one exists.
                if (stream != null)
                    stream.ReadTimeout = value;
            }
        }

        public override int WriteTimeout
        {
            get { return writeTimeout; }
            set
            {
                writeTimeout = value;
                // Passed to the stream only once one exists.
                if (stream != null)
                    stream.WriteTimeout = value;
            }
        }

        public override string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public override void Flush()
        {
            byte[] discard = new byte[256];
            // Discards only what has already arrived, in chunks of at most 256 bytes, and does not
            // wait for bytes still in transit. With 600 bytes waiting, it reads 256, 256, then 88.
            while (client.Available > 0)
                stream.Read(discard, 0, Math.Min(client.Available, discard.Length));
        }

        public override void Shutdown()
        {
            if (client != null)
                client.Close();
            // Clearing both makes IsOpen report false and lets a later open() build a new client.
            client = null;
            stream = null;
        }
    }
}
