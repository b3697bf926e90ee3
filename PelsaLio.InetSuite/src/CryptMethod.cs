/*
 * Direction of a cryptographic operation, with Encrypt as 0 and Decrypt as 1.
 */
namespace PelsaLio.InetSuite
{
	public enum CryptMethod : int
	{
		Encrypt = 0,
		Decrypt = 1
	}
}
