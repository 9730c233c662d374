using System;
using FiberizerApi.DAL.Models.FileType;

namespace FiberizerShared
{
    /// <summary>
    /// A file to upload: its name without extension, the extension (with or without the dot) and the zipped body.
    /// </summary>
    public class UploadFileModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public byte[] ZippedData { get; set; }

        public FileType ToFileType()
        {
            return Extension.ToFileType();
        }

        public bool Is(FileType type)
        {
            return Extension.IsSupportedByDatabase() && ToFileType() == type;
        }

        public string FullName()
        {
            return Name + "." + Extension?.TrimStart('.');
        }
    }
}
