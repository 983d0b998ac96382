/*
 * Carries one raw transport exchange to Transport handlers, built by SReader.OnTransport from a
 * direction flag, the bytes and a timeout; all three are fixed at construction.
 */
using System;

namespace BraneRio
{
    /// <summary>
    /// Tranport Event
    /// </summary>
    public class TransportListenerEventArgs : EventArgs
    {
        public bool Tx
        {
            get { return _tx; }
        }
        /// <summary>
        /// Returns the stored array itself, so a handler that edits it alters what later handlers
        /// see.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        public int Timeout
        {
            get { return _timeout; }
        }
        private bool _tx = false;
        private byte[] _data = null;
        private int _timeout = 0;
        /// <param name="tx"></param>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        public TransportListenerEventArgs(bool tx, byte[] data, int timeout)
        {
            _timeout = timeout;
            _tx = tx;
            _data = data;
        }
    }
}
