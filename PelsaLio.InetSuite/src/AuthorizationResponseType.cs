/*
 * Lists three authorization response kinds, implicitly numbered 0 to 2 in order.
 */
namespace PelsaLio.InetSuite
{
    public enum AuthorizationResponseType : int
    {
        AuthCode,
        AuthToken,
        Extension
    }
}
