// Stands in for ZetaLongPaths (long-path file and folder helpers): the members 003 OxFileSyncronizer,
// OxFileSyncronizationChecker and 007 (OxFileSynch, DragAndDropCopy, BackupSettingsViewModel) call, handed on to System.IO.
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    /// <summary>
    /// ZetaLongPaths calls the Win32 file API with the \\?\ long-path prefix; these helpers go
    /// through System.IO instead, so paths are held to its length limits.
    /// </summary>
    public static class ZlpIOHelper
    {
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public static void MoveDirectory(string sourcePath, string destinationPath) => Directory.Move(sourcePath, destinationPath);

        public static void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

        public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public static void WriteAllBytes(string path, byte[] content) => File.WriteAllBytes(path, content);

        public static void DeleteFile(string path) => File.Delete(path);

        public static void MoveFile(string sourcePath, string destinationPath, bool overwrite)
        {
            if (overwrite && File.Exists(destinationPath))
                File.Delete(destinationPath);
            File.Move(sourcePath, destinationPath);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, SearchOption searchOption) => GetFiles(directoryPath, "*", searchOption);

        public static ZlpFileInfo[] GetFiles(string directoryPath, string pattern, SearchOption searchOption) =>
            Directory.GetFiles(directoryPath, pattern, searchOption).Select(p => new ZlpFileInfo(p)).ToArray();

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, SearchOption searchOption) => GetDirectories(directoryPath, "*", searchOption);

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath, string pattern, SearchOption searchOption) =>
            Directory.GetDirectories(directoryPath, pattern, searchOption).Select(p => new ZlpDirectoryInfo(p)).ToArray();
    }

    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            OriginalPath = path;
        }

        public ZlpFileInfo(ZlpFileInfo file) : this(file.OriginalPath)
        {
        }

        public string OriginalPath { get; }
        public string FullName => Path.GetFullPath(OriginalPath);
        public string Name => Path.GetFileName(OriginalPath);
        public string Extension => Path.GetExtension(OriginalPath);
        public long Length => new FileInfo(OriginalPath).Length;
    }

    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            OriginalPath = path;
        }

        public string OriginalPath { get; }
        public string FullName => Path.GetFullPath(OriginalPath);
        public string Name => new DirectoryInfo(OriginalPath).Name;

        public ZlpFileInfo[] GetFiles() => ZlpIOHelper.GetFiles(OriginalPath, SearchOption.TopDirectoryOnly);

        public ZlpDirectoryInfo[] GetDirectories() => ZlpIOHelper.GetDirectories(OriginalPath, SearchOption.TopDirectoryOnly);
    }

    public class ZlpFileOrDirectoryInfo
    {
        public ZlpFileOrDirectoryInfo(string path)
        {
            IsDirectory = System.IO.Directory.Exists(path);
            IsFile = System.IO.File.Exists(path);
            File = new ZlpFileInfo(path);
            Directory = new ZlpDirectoryInfo(path);
        }

        public bool IsFile { get; }
        public bool IsDirectory { get; }
        public ZlpFileInfo File { get; }
        public ZlpDirectoryInfo Directory { get; }
    }
}
