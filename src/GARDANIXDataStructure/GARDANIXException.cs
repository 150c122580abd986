using System;

namespace GARDANIXDataStructure
{
    /// <summary>
    /// Wraps an exception; its Message is the inner one (an error code when the inner message is one).
    /// </summary>
    public class GARDANIXException : Exception
    {
        public GARDANIXException(Exception innerException)
            : base(innerException == null ? null : innerException.Message, innerException)
        {
        }
    }
}
