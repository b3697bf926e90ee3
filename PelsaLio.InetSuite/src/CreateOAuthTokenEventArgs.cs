/*
 * Declares the handler signature for events raised with a CreateOAuthTokenEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CreateOAuthTokenEventHandler(object sender, CreateOAuthTokenEventArgs e);
}
