/*
 * Declares the handler signature for events raised with a BodyEncodingProgressEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void BodyEncodingProgressEventHandler(object sender, BodyEncodingProgressEventArgs e);
}
