/*
 * Declares the handler signature for events raised with an AcceptCookieEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void AcceptCookieEventHandler(object sender, AcceptCookieEventArgs args);
}
