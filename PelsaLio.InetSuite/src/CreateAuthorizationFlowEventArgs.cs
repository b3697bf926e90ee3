/*
 * Declares the handler signature for events raised with a CreateAuthorizationFlowEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CreateAuthorizationFlowEventHandler(object sender, CreateAuthorizationFlowEventArgs e);
}
