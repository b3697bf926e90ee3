/*
 * Declares the handler signature for events raised with a CookieEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CookieEventHandler(object sender, CookieEventArgs args);
}
