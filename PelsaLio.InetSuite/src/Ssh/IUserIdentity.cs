/*
 * Declares the callbacks an SSH client uses to get a user's name, password and key, and to show a
 * server banner with its language.
 */
using System.Security.Cryptography.X509Certificates;
using PelsaLio.InetSuite.Debug;
using PelsaLio.InetSuite.Calendar;

namespace PelsaLio.InetSuite.Ssh {
    /// <summary>
    /// Specifies a user identity interface.
    /// </summary>
    public interface IUserIdentity
    {
        string GetUserName();

        string GetPassword();

        PrivateKeyInfo GetUserKey();

        void ShowBanner(string message, string language);
    }
}
