using System;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Represents errors that occur when operating HTTP-MAIL protocol.
    /// </summary>
    [Serializable()] 
    public class HttpMailError: HttpError
    {
        /// <summary>
        /// Creates HttpMailError exception.
        /// </summary>
        public HttpMailError(string message, int errorCode, string responseText): base(
            message, errorCode, responseText)
        {
        }

        /// <summary>
        /// Creates HttpMailError exception.
        /// </summary>
        public HttpMailError(string message, int errorCode, string responseText, Exception innerException): base(
            message, errorCode, responseText, innerException)
        {
        }
    }
}
