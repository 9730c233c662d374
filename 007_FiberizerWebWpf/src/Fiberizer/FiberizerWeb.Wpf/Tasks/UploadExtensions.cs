using System;
using System.Collections.Generic;
using FiberizerApi.DAL.Models.FileType;

namespace FiberizerShared
{
    // The limits of an upload to a data store.
    public static class FiberizerApiSettings
    {
        public const int MaxUploadedFileSizeMb = 100;

        public const long MaxUploadedFileSizeBytes = MaxUploadedFileSizeMb * 1024L * 1024L;
    }

    public static class UploadExtensions
    {
        // The items in upload requests of at most MaxUploadedFileSizeBytes each (an item bigger than that goes alone).
        public static IEnumerable<List<T>> DivideForChunks<T>(this IEnumerable<T> items, Func<T, long> size)
        {
            var chunk = new List<T>();
            long chunkSize = 0;
            foreach (var item in items)
            {
                var itemSize = size(item);
                if (chunk.Count > 0 && chunkSize + itemSize > FiberizerApiSettings.MaxUploadedFileSizeBytes)
                {
                    yield return chunk;
                    chunk = new List<T>();
                    chunkSize = 0;
                }
                chunk.Add(item);
                chunkSize += itemSize;
            }
            if (chunk.Count > 0)
                yield return chunk;
        }

        // An extension as the program's files carry it: ".sor".
        public static string NormalizeExtension(this string extension)
        {
            return "." + (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
        }

        public static void SetExtension(this UploadFileModel file, FileType type)
        {
            file.Extension = type.ToTypeString().NormalizeExtension();
        }
    }
}
