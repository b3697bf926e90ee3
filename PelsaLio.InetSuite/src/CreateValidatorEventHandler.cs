/*
 * Declares the handler signature for events raised with a CreateValidatorEventArgs.
 */
namespace PelsaLio.InetSuite
{
    public delegate void CreateValidatorEventHandler(object sender, CreateValidatorEventArgs e);
}
