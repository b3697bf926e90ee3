/*
 * Compression levels; Default is -1 so it stays distinct from NoCompression at 0.
 */
namespace PelsaLio.InetSuite
{
    public enum CompressionLevel
    {
        Default = -1,
        NoCompression = 0,
        BestSpeed = 1,
        BestCompression = 9
    }
}
