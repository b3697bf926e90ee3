/*
 * Lists five authorization flow kinds with implicit values 0 to 4; reordering changes them.
 */
namespace PelsaLio.InetSuite
{
    public enum AuthorizationFlowType : int
    {
        AuthCodeFlow,
        ImplicitGrantFlow,
        ClientCredentialsFlow,
        UserPasswordFlow,
        RefreshTokenFlow
    }
}
