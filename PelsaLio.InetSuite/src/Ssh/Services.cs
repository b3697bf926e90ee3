/*
 * Declares delegate types for SSH events: one that delivers a server banner and one that asks its
 * handler to verify the SSH server.
 */
using PelsaLio.InetSuite.Debug;
using PelsaLio.InetSuite.Utils;

namespace PelsaLio.InetSuite.Ssh {
    /// <summary>
    /// Represents the SSH event.
    /// </summary>
    public delegate void ShowBannerEventHandler(object sender, ShowBannerEventArgs e);

    public delegate void VerifySshServerEventHandler(object sender, VerifySshServerEventArgs e);
}
