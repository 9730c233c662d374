/*
 * Describes files to upload and sorts them before upload. A subclass calls DoValidate, which puts
 * each file into exactly one of three lists: too big, unsupported or supported. It returns an
 * upload model for each supported file, with the file's bytes passed through the given zip
 * function.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FiberizerApi.DAL.Models.FileType;

namespace FiberizerShared
{
    // A file to upload, as a file dialog, the command line or the data folder gives it.
    public interface IFileInfo
    {
        string Name { get; }

        string NameWithoutExtension { get; }

        string Extension { get; }

        string FullName { get; }

        long Length { get; }

        byte[] Data { get; }
    }

    public class FileInfoWrapper : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public FileInfoWrapper(string path)
        {
            _fileInfo = new FileInfo(path);
        }

        public string Name => _fileInfo.Name;

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(_fileInfo.Name);

        public string Extension => _fileInfo.Extension;

        public string FullName => _fileInfo.FullName;

        public long Length => _fileInfo.Length;

        /// <summary>
        /// Reads the whole file from disk each time this property is read.
        /// </summary>
        public byte[] Data => File.ReadAllBytes(_fileInfo.FullName);
    }

    // Sorts files to upload into too big, unsupported and supported; reads and zips the supported ones.
    public abstract class UploadValidator
    {
        private readonly List<IFileInfo> _files;
        private readonly long _maxFileSize;
        private readonly Func<byte[], byte[]> _zip;

        protected readonly List<IFileInfo> _tooBig = new List<IFileInfo>();
        protected readonly List<IFileInfo> _unsupported = new List<IFileInfo>();
        protected readonly List<IFileInfo> _supported = new List<IFileInfo>();

        protected UploadValidator(List<IFileInfo> files, long maxFileSize, Func<byte[], byte[]> zip)
        {
            _files = files;
            _maxFileSize = maxFileSize;
            _zip = zip;
        }

        /// <summary>
        /// Clears the three lists first, so repeated calls reflect only this pass. Size is checked
        /// before extension, so a too-big file of an unsupported type counts as too big. A file
        /// exactly maxFileSize long is accepted.
        /// </summary>
        protected List<UploadFileModel> DoValidate()
        {
            _tooBig.Clear();
            _unsupported.Clear();
            _supported.Clear();
            var result = new List<UploadFileModel>();
            foreach (var file in _files)
            {
                if (file.Length > _maxFileSize)
                    _tooBig.Add(file);
                else if (!file.Extension.IsSupportedToUpload())
                    _unsupported.Add(file);
                else
                {
                    _supported.Add(file);
                    // Supported files are read and zipped right here, in input order, so memory
                    // grows with their total size.
                    result.Add(BufferFile(file, _zip));
                }
            }
            return result;
        }

        /// <summary>
        /// Each model gets a new Guid, the name without its extension, and the extension exactly as
        /// the IFileInfo gives it.
        /// </summary>
        protected static UploadFileModel BufferFile(IFileInfo fileInfo, Func<byte[], byte[]> zip)
        {
            return new UploadFileModel
            {
                Id = Guid.NewGuid(),
                Name = fileInfo.NameWithoutExtension,
                Extension = fileInfo.Extension,
                ZippedData = zip(fileInfo.Data)
            };
        }
    }
}
