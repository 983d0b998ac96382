/*
 * Event data that keeps only the Message text copied from a ReaderException.
 */
using System;

namespace BraneRio
{
    public class ReaderExceptionEventArgs : EventArgs
    {
        public string Message { get { return message; } }
        private string message = null;

        public ReaderExceptionEventArgs(ReaderException e)
        {
            message = e.Message;
        }
    }
}
