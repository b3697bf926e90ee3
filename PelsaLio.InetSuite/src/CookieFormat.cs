/*
 * Cookie formats numbered implicitly 0 to 2, with Netscape as 0.
 */
namespace PelsaLio.InetSuite
{
    public enum CookieFormat
    {
        Netscape,
        Rfc2109,
        Rfc2965
    }
}
