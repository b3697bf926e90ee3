/*
 * Declares the handler signature for events raised with an AttachmentSavedEventArgs.
 */
namespace PelsaLio.InetSuite
{
	public delegate void AttachmentSavedEventHandler(object sender, AttachmentSavedEventArgs e);
}
