using System.IO;

namespace GSGWatcher
{
    public static class Utility
    {
        /// <summary>
        /// The folder of the watcher's exe, without a trailing separator.
        /// </summary>
        public static string fnGetAppBasePath()
        {
            return Path.GetDirectoryName(typeof(Utility).Assembly.Location);
        }
    }
}
