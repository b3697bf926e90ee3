/*
 * Lists three authorization end point kinds, numbered 0 to 2 in declaration order.
 */
namespace PelsaLio.InetSuite
{
    public enum AuthorizationEndPointType : int
    {
        EnterCodeForm,
        LocalWebServer,
        WebApplication
    }
}
