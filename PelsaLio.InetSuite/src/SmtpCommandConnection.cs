/*
 * Holds the state of one SMTP client session: host name, user name, EHLO and authorization flags,
 * a CRAM-MD5 key, the sender, the recipient list and an NTLM server context. The fields are
 * internal and set by other code in the assembly, while the public properties only read them.
 * Reset clears just the sender and recipients of the current message, and InitParams returns host,
 * user, authorization, key and state to the Connect stage. The connection owns its NTLM context:
 * replacing it disposes the old one, and Dispose releases it.
 */
namespace PelsaLio.InetSuite
{
    using PelsaLio.InetSuite.Sspi;

    public class SmtpCommandConnection : CommandConnection
    {
        internal SmtpConnectionState connectionState;
        internal string hostName;
        internal string userName;
        internal bool isEHLO;
        internal bool isAuthorized;
        internal string cramMD5Key;
        internal string mailFrom;
        internal NtAuthServerSspi ntlmAuth;

        /// <summary>
        /// Clears only the per-message data; host, user and authorization survive, so another
        /// message can follow on the same session.
        /// </summary>
        internal void Reset() 
        {
            this.mailFrom = "";
            this.RcptToList.Clear();
        }

        /// <summary>
        /// Disposes any previous context before storing the new one, so passing null releases the
        /// current context without replacing it.
        /// </summary>
        internal void AssignNtlm(NtAuthServerSspi ntlmAuth)
        {
            if (this.ntlmAuth != null) {
                this.ntlmAuth.Dispose();
            }

            this.ntlmAuth = ntlmAuth;
        }

        internal void InitParams()
        {
            hostName = "";
            isAuthorized = false;
            userName = "";
            cramMD5Key = "";
            connectionState = SmtpConnectionState.Connect;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                AssignNtlm(null);
            }

            base.Dispose(disposing);
        }

        public SmtpCommandConnection()
        {
            // The list is created before InitParams because Reset clears it and would fail on a
            // null list.
            RcptToList = new StringCollectionEx();
            InitParams();
        }

        public SmtpConnectionState ConnectionState
        {
            get { return connectionState; }
        }

        public string UserName
        {
            get { return userName; }
        }

        public string HostName
        {
            get { return hostName; }
        }

        public bool IsEHLO
        {
            get { return isEHLO; }
        }

        public bool IsAuthorized
        {
            get { return isAuthorized; }
        }

        public string MailFrom
        {
            get { return mailFrom; }
        }

        public StringCollectionEx RcptToList { get; }

    }
}
