/*
 * Declares the handler signature for events raised with a CreateCommandParamsEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CreateCommandParamsEventHandler(object sender, CreateCommandParamsEventArgs e);
}
