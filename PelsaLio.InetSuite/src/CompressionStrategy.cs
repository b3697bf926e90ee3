/*
 * Compression strategies explicitly numbered 0 to 4, with Default as 0.
 */
namespace PelsaLio.InetSuite
{
    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        Huffman = 2,
        RLE = 3,
        Fixed = 4
    }
}
