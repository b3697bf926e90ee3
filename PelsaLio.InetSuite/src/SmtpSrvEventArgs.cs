/*
 * Event argument classes for the SMTP server's authentication, sender, recipient, message
 * received, message delivered and account creation steps. Each class derives from
 * SmtpConnectionEventArgs and so carries the session's connection. Values taken from the client
 * are read-only, while properties such as Action, IsAuthorized, Handled, ForwardTo and Account
 * have setters so a handler can write back its decision.
 */
namespace PelsaLio.InetSuite
{
    using System;

    public class SmtpConnectionEventArgs : EventArgs
    {
        public SmtpConnectionEventArgs(SmtpCommandConnection connection)
        {
            this.Connection = connection;
        }

        public SmtpCommandConnection Connection { get; }
    }


    public class SmtpAuthenticateEventArgs : SmtpConnectionEventArgs
    {
        public SmtpAuthenticateEventArgs(
            SmtpCommandConnection connection, 
            MailUserAccountItem account, 
            string userName)
            : base(connection)
        {
            this.Account = account;
            this.UserName = userName;

            // Both flags start false, so unless a handler sets them the arguments report the user
            // as not authorized and the event as unhandled.
            this.IsAuthorized = false;
            this.Handled = false;
        }

        /// <summary>
        /// Settable so a handler can supply or replace the account matched to the user name.
        /// </summary>
        public MailUserAccountItem Account { get; set; }

        public string UserName { get; }

        public bool IsAuthorized { get; set; }

        public bool Handled { get; set; }
    }


    public class SmtpMailFromEventArgs : SmtpConnectionEventArgs
    {
        public SmtpMailFromEventArgs(
            SmtpCommandConnection connection, 
            string mailFrom, 
            SmtpMailFromAction action)
            : base(connection)
        {
            this.MailFrom = mailFrom;
            this.Action = action;
        }

        public string MailFrom { get; }

        /// <summary>
        /// Arrives with the caller's initial choice, which a handler may overwrite to accept or
        /// reject the sender.
        /// </summary>
        public SmtpMailFromAction Action { get; set; }
    }


    public class SmtpRecipientToEventArgs : SmtpConnectionEventArgs
    {
        public SmtpRecipientToEventArgs(
            SmtpCommandConnection connection, 
            string rcptTo,
            string forwardTo,
            SmtpRcptToAction action)
            : base(connection)
        {
            this.RcptTo = rcptTo;
            this.ForwardTo = forwardTo;
            this.Action = action;
        }

        public string RcptTo { get; }

        /// <summary>
        /// Settable along with Action, so a handler can redirect a recipient as well as choose what
        /// happens to it.
        /// </summary>
        public string ForwardTo { get; set; }

        public SmtpRcptToAction Action { get; set; }
    }


    public class SmtpMessageReceivedEventArgs : SmtpConnectionEventArgs
    {
        public SmtpMessageReceivedEventArgs(
            SmtpCommandConnection connection, 
            string mailFrom, 
            string[] recipients,
            StringCollectionEx message,
            SmtpMailDataAction action)
            : base(connection)
        {
            this.MailFrom = mailFrom;
            this.Recipients = recipients;
            this.Message = message;
            this.Action = action;
        }

        public string MailFrom { get; }

        /// <summary>
        /// Recipients and Message only block reassignment; the array and collection contents can
        /// still be changed through them.
        /// </summary>
        public string[] Recipients { get; }

        public StringCollectionEx Message { get; }

        public SmtpMailDataAction Action { get; set; }
    }


    /// <summary>
    /// Unlike the received event, this names a single recipient together with its account, and only
    /// Action is writable.
    /// </summary>
    public class SmtpMessageDeliveredEventArgs : SmtpConnectionEventArgs
    {
        public SmtpMessageDeliveredEventArgs(SmtpCommandConnection connection, string mailFrom, string recipient,
            MailUserAccountItem account, StringCollectionEx message, SmtpMailDataAction action)
            : base(connection)
        {
            this.MailFrom = mailFrom;
            this.Recipient = recipient;
            this.Account = account;
            this.Message = message;
            this.Action = action;
        }

        public string MailFrom { get; }

        public string Recipient { get; }

        public MailUserAccountItem Account { get; }

        public StringCollectionEx Message { get; }

        public SmtpMailDataAction Action { get; set; }
    }


    public class SmtpCreateUserAccountEventArgs : SmtpConnectionEventArgs
    {
        public SmtpCreateUserAccountEventArgs(
            SmtpCommandConnection connection,
            string userName,
            string email)
            : base(connection)
        {
            this.UserName = userName;
            this.Email = email;

            // Account starts null; a handler sets it to report the account it created for the user
            // name and email.
            this.Account = null;
        }

        public string UserName { get; }

        public string Email { get; }

        public MailUserAccountItem Account { get; set; }
    }
}
