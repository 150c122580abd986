using System.IO;

namespace GARDANIXFileIO
{
    internal static class FileIOPath
    {
        /// <summary>
        /// Callers build Windows paths with '\'; turn them into paths of this system.
        /// </summary>
        internal static string Normalize(string path)
        {
            return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
