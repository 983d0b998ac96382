/*
 * Declares the byte-level channel a reader talks through: an implementation opens it, moves byte
 * ranges in and out by length and offset, and closes it with Shutdown. It exposes serial settings
 * (port name, baud rate) and a TCP port side by side, so one abstract type can describe either
 * kind of link.
 */
namespace BraneRio
{
    public abstract class SerialTransport
    {
        public abstract void open();

        /// <param name="length"></param>
        /// <param name="message"></param>
        /// <param name="offset"></param>
        public abstract void SendBytes(int length, byte[] message, int offset);

        /// <param name="length"></param>
        /// <param name="messageSpace"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public abstract int ReceiveBytes(int length, byte[] messageSpace, int offset);

        public abstract int TcpPort
        {
            get;
            set;
        }
        public abstract int BaudRate
        {
            get;
            set;
        }
        public abstract bool IsOpen
        {
            get;
        }
        public abstract int ReadTimeout
        {
            get;
            set;
        }
        public abstract int WriteTimeout
        {
            get;
            set;
        }
        public abstract string PortName
        {
            get;
            set;
        }

        public abstract void Flush();

        public abstract void Shutdown();
    }
}
