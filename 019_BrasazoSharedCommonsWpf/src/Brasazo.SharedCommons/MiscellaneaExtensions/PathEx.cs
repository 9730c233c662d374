/*
 * Swaps the file name of a path but keeps its directory and extension; on Windows "a\b.txt" with
 * "c" becomes "a\c.txt". A null fileName returns null and a null path returns fileName unchanged.
 */
using System.IO;

namespace Brasazo.SharedCommons.Miscellanea
{
    public static class PathEx
    {
        public static string SetFileNameWithoutExtension(string path, string fileName)
        {
            if (fileName == null)
                return null;

            if (path == null)
                return fileName;

            var dirName = Path.GetDirectoryName(path);

            var result = fileName + Path.GetExtension(path);

            return dirName != null ? Path.Combine(dirName, result) :result;
        }
    }
}
