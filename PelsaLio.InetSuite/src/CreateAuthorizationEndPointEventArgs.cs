/*
 * Declares the handler signature for events raised with a CreateAuthorizationEndPointEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CreateAuthorizationEndPointEventHandler(object sender, CreateAuthorizationEndPointEventArgs e);
}
