using System.IO;

namespace Brasazo.SharedCommons.Miscellanea
{
    public static class DiskUtils
    {
        public static void CreateFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            //From the documentation of Directory:
            // ".NET Framework 2.0 and later: 
            // If path describes a directory that already exists, 
            // this method does not throw an exception."

            if (Directory.Exists(path))
                return;

            CreateFolder(Path.GetDirectoryName(path));
            Directory.CreateDirectory(path);
        }
    }
}
