namespace BraneRio
{
    /// <summary>
    /// A reader error raised while talking to the reader, or refused by it.
    /// </summary>
    public class ReaderCommException : ReaderException
    {
        public ReaderCommException(string message)
            : base(message)
        {
        }
    }
}
