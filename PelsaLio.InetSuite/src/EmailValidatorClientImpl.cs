/*
 * Supplies an internal concrete subclass of EmailValidatorClient with only a parameterless
 * constructor.
 */
namespace PelsaLio.InetSuite
{
	internal class EmailValidatorClientImpl : EmailValidatorClient 
	{
		public EmailValidatorClientImpl()
		{
		}
	}
}
