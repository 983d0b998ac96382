/*
 * Carries the reader's bytes over a local serial port, forwarding every operation to one
 * System.IO.Ports.SerialPort. The port name, baud rate and timeouts go through the properties
 * before open(). CreatSerialReader pairs a new transport with a SerialReader built from the URI's
 * path.
 */
using System;
using System.IO.Ports;

namespace BraneRio
{
    /// <summary>
    /// Byte link to a reader over a serial port. PortName and BaudRate are set before open().
    /// </summary>
    public class SerialTransportNative : SerialTransport
    {
        private SerialPort port = new SerialPort();
        /// <summary>
        /// Only stored and returned; nothing on the serial link reads it.
        /// </summary>
        private int tcpPort;

        /// <summary>
        /// Registered by SReader.Create for scheme "sld": the port is the URI's path.
        /// </summary>
        public static SReader CreatSerialReader(string uriString)
        {
            return new SerialReader(new Uri(uriString).AbsolutePath, new SerialTransportNative());
        }

        public override void open()
        {
            port.Open();
        }

        public override void SendBytes(int length, byte[] message, int offset)
        {
            port.Write(message, offset, length);
        }

        public override int ReceiveBytes(int length, byte[] messageSpace, int offset)
        {
            // Returns how many bytes actually arrived, which can be fewer than length.
            // SerialPort.Read throws TimeoutException when nothing comes within ReadTimeout.
            return port.Read(messageSpace, offset, length);
        }

        public override int TcpPort
        {
            get { return tcpPort; }
            set { tcpPort = value; }
        }

        public override int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public override bool IsOpen
        {
            get { return port.IsOpen; }
        }

        public override int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return port.WriteTimeout; }
            set { port.WriteTimeout = value; }
        }

        public override string PortName
        {
            get { return port.PortName; }
            set { port.PortName = value; }
        }

        public override void Flush()
        {
            // Drops both received bytes not yet read and bytes queued but not yet sent.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
        }

        public override void Shutdown()
        {
            port.Close();
        }
    }
}
