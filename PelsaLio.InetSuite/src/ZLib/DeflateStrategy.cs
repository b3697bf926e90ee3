/*
 * Lists five deflate strategy choices, numbered from zero to four.
 */
namespace PelsaLio.InetSuite.ZLib
{
	internal enum DeflateStrategy
	{
		Default = 0,
		Filtered = 1,
		Huffman = 2,
		RLE = 3,
		Fixed = 4
	}
}
