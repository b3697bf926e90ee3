/*
 * Error type for SMTP command failures; each constructor hands its arguments unchanged to
 * TcpCommandServerError and adds no state of its own. The overloads differ only in whether a
 * command name, an inner exception and a needClose flag are supplied, and what needClose causes is
 * decided by the base class.
 */
namespace PelsaLio.InetSuite
{
    using System;

    [Serializable]
    public class SmtpServerError : TcpCommandServerError
    {
        public SmtpServerError(string message, int errorCode) 
            : base(message, errorCode)
        {
        }

        public SmtpServerError(string command, string message, int errorCode) 
            : base(command, message, errorCode)
        {
        }

        public SmtpServerError(string command, string message, int errorCode, bool needClose) 
            : base(command, message, errorCode, needClose)
        {
        }

        public SmtpServerError(string command, string message, int errorCode, Exception exception) 
            : base(command, message, errorCode, exception)
        {
        }

        public SmtpServerError(string command, string message, int errorCode, Exception exception, bool needClose) 
            : base(command, message, errorCode, exception, needClose)
        {
        }
    }
}
