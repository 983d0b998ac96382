using System;

namespace BraneRio
{
    /// <summary>
    /// Base exception for reader errors. Only the message is carried.
    /// </summary>
    public class ReaderException : Exception
    {
        public ReaderException(string message)
            : base(message)
        {
        }
    }
}
