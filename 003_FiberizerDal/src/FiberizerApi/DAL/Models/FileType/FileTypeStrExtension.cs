using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerApi.DAL.Models.FileType
{
    /// <summary>
    /// File types and the extensions their files carry (on disk, in names, in the API).
    /// </summary>
    public static class FileTypeStrExtension
    {
        private static readonly Dictionary<FileType, string> TypeStrings = new Dictionary<FileType, string>
        {
            { FileType.Sor, "sor" },
            { FileType.Pdf, "pdf" },
            { FileType.Excel, "xlsx" },
            { FileType.Bidir, "bidir" },
            { FileType.CompareMany, "compare" },
            { FileType.OxScheme, "oxscheme" },
            { FileType.CableInstance, "cableinstance" },
            { FileType.Fiberscope, "jpg" },
            { FileType.OpticalTester, "oxlts" },
            { FileType.LinkMap, "lmap" },
        };

        private static readonly Dictionary<string, string> AlternateExts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "jpeg", "jpg" },
            { "oxscout", "lmap" },
        };

        private static readonly FileType[] UploadableTypes =
            { FileType.Sor, FileType.Pdf, FileType.Excel, FileType.OxScheme, FileType.Fiberscope, FileType.OpticalTester, FileType.LinkMap };

        public static string ToTypeString(this FileType type)
        {
            return TypeStrings.TryGetValue(type, out var s) ? s : throw new ArgumentException($"{type} has no extension");
        }

        /// <summary>
        /// The extension a file gets outside the database (export): the usual one of its kind.
        /// </summary>
        public static string ToAlternateTypeString(this FileType type)
        {
            return type.ToTypeString();
        }

        /// <summary>
        /// Maps another spelling of an extension ("jpeg", ".JPEG") to the one the database uses, with the dot if it had one
        /// (".jpg"); other extensions are returned as they are.
        /// </summary>
        public static string AdjustAlternateExt(this string ext)
        {
            return AlternateExts.TryGetValue(Normalize(ext), out var adjusted) ? (ext.Contains(".") ? "." : "") + adjusted : ext;
        }

        public static FileType ToFileType(this string ext)
        {
            return TryGetFileType(ext, out var type) ? type : throw new ArgumentException($"unknown file extension '{ext}'");
        }

        public static bool IsSupportedToUpload(this string ext)
        {
            return TryGetFileType(ext, out var type) && UploadableTypes.Contains(type);
        }

        /// <summary>
        /// The extensions (without the dot) of the files that can be uploaded, other spellings too.
        /// </summary>
        public static IEnumerable<string> UploadSupports =>
            UploadableTypes.Select(ToTypeString).Concat(AlternateExts.Where(x => x.Value.IsSupportedToUpload()).Select(x => x.Key));

        public static bool IsSupportedByDatabase(this string ext)
        {
            return TryGetFileType(ext, out _);
        }

        private static bool TryGetFileType(string ext, out FileType type)
        {
            var key = AdjustAlternateExt(Normalize(ext));
            var found = TypeStrings.Where(x => x.Value == key).Select(x => (FileType?)x.Key).FirstOrDefault();
            type = found.GetValueOrDefault();
            return found.HasValue;
        }

        private static string Normalize(string ext)
        {
            return (ext ?? "").Trim().TrimStart('.').ToLowerInvariant();
        }
    }
}
