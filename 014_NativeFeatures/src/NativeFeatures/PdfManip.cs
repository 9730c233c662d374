/*
 * Loads the PdfManip native library and uses it to split a PDF into its embedded .sor files and a
 * copy of the document with attachments removed. GetPdfEmbeddedSorsAndPdfWithoutAttachments parses
 * the bytes into one native document handle and reads the attachment count once. It passes handle
 * and count first to the .sor extraction and then to the removal step, which edits that same
 * document before serializing it. Extraction must come first, because removal takes the
 * attachments out of the document. The document handle is freed in a finally block, and any native
 * step that reports failure raises an Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FiberizerShared.ReportGenerator;
using PdfFileData = FiberizerShared.ReportGenerator.PdfFileData;

namespace NativeFeatures
{
    internal class PdfManip
    {
        /// <summary>
        /// Native calls that return a count or a length use 0 to signal failure.
        /// </summary>
        private const uint Failed = 0;
        private const string PdfManipDllName = "PdfManip.dll";
        private readonly string _pdfManipDir;

        private enum AttachToReport
        {
            No,
            Yes
        }

        public PdfManip(string rootPath)
        {
            var is64 = IntPtr.Size == 8;
            // For a root R this is R\Libs\PdfManip\x64 in a 64-bit process and the x86 folder
            // otherwise; the externs name only the DLL file, so it is loaded from here before any
            // call.
            _pdfManipDir = Path.Combine(rootPath, @"Libs\PdfManip", is64 ? "x64" : "x86");

            var pdfManipDllPath = Path.Combine(_pdfManipDir, PdfManipDllName);
            DllLoader.LoadDllWithSatellites(_pdfManipDir, pdfManipDllPath);
        }

        public PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] pdfData)
        {
            var pdfDocument = IntPtr.Zero;
            try
            {
                pdfDocument = PdfManip_ParsePdfFile(pdfData, (uint)pdfData.Length);
                if (pdfDocument == IntPtr.Zero)
                {
                    throw new Exception("Can't parse pdf file");
                }

                // Counts every embedded file whatever its type, and both helpers receive this same
                // count.
                var sorCount = PdfManip_GetEmbeddedFilesNum(pdfDocument);
                var embededSors = GetPdfEmbeddedSors(sorCount, pdfDocument);
                var pdfDataWithoutAttachments = GetPdfWithoutAttachments(sorCount, pdfDocument);

                return new PdfOutput
                {
                    EmbededSors = embededSors,
                    PdfData = pdfDataWithoutAttachments
                };
            }
            finally
            {
                // The handle stays zero if parsing failed, so nothing is freed in that case.
                if (pdfDocument != IntPtr.Zero)
                {
                    PdfManip_FreePdfDocument(pdfDocument);
                }
            }
        }

        private static IEnumerable<PdfFileData> GetPdfEmbeddedSors(uint fileCount, IntPtr pdfDocument)
        {
            var result = new List<PdfFileData>();

            for (var fileIndex = 0; fileIndex < fileCount; fileIndex++)
            {
                var embeddedFileNamePointer = PdfManip_GetEmbeddedFileName(pdfDocument, (uint)fileIndex);
                if (embeddedFileNamePointer == IntPtr.Zero)
                {
                    throw new Exception("Can't get embedded sor name");
                }

                var attachedFileName = Utf8Marshaler.PrtToString(embeddedFileNamePointer);
                // Only names ending in .sor in any letter case are kept, e.g. "A.SOR" and "b.sor"
                // but not "notes.txt"; skipped files are never size-checked.
                if (!attachedFileName.ToUpperInvariant().EndsWith(".SOR", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var embeddedSorSize = PdfManip_GetEmbeddedFileSize(pdfDocument, (uint)fileIndex);
                // A zero size counts as failure, so an empty .sor attachment aborts the whole
                // call.
                if (embeddedSorSize == 0)
                {
                    throw new Exception("Can't get embedde sor size");
                }

                var embeddedSor = new byte[(int)embeddedSorSize];
                var extracted = PdfManip_ExtractEmbeddedFile(pdfDocument, (uint)fileIndex, embeddedSor, embeddedSorSize);
                // The copy must fill the whole buffer; a shorter count throws rather than
                // returning a truncated trace.
                if (extracted == Failed || extracted != embeddedSorSize)
                {
                    throw new Exception("Can't getting embedded sor data");
                }

                result.Add(new PdfFileData { Name = attachedFileName, Data = embeddedSor });
            }

            return result;
        }

        private static byte[] GetPdfWithoutAttachments(uint sorCount, IntPtr pdfDocument)
        {
            for (var fileIndex = 0; fileIndex < sorCount; fileIndex++)
            {
                // Passes index 0 on every pass, once per file counted by the caller, so .sor and
                // non-.sor attachments alike are targeted.
                if (PdfManip_RemoveEmbeddedFile(pdfDocument, (uint)0) == Failed)
                {
                    throw new Exception("Can't remove embedded file");
                }
            }

            var serializedPdfBuffer = PdfManip_SerializeDocument(pdfDocument);
            if (serializedPdfBuffer == IntPtr.Zero)
            {
                throw new Exception("Can't serialized pdf");

            }

            var serializedPdfSize = PdfManip_GetBufferSize(serializedPdfBuffer);
            if (serializedPdfSize == 0)
            {
                throw new Exception("Can't get buffer size");
            }

            // Same size-then-copy pattern as the attachments: the serialized buffer's size sets
            // the array length, and the extracted count must match it.
            var pdfWithoutAttachments = new byte[(int)serializedPdfSize];
            var extractedPdfSize = PdfManip_ExtractBufferData(serializedPdfBuffer, pdfWithoutAttachments, serializedPdfSize);
            if (extractedPdfSize == Failed || extractedPdfSize != serializedPdfSize)
            {
                throw new Exception("Can't get pdf");
            }

            // The serialized buffer is freed only after its bytes are in the managed array.
            PdfManip_FreeBuffer(serializedPdfBuffer);

            return pdfWithoutAttachments;
        }

        /// <summary>
        /// Document handles from here are released with PdfManip_FreePdfDocument, and serialized
        /// buffers with PdfManip_FreeBuffer.
        /// </summary>
        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PdfManip_ParsePdfFile(byte[] data, uint dataLen);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void PdfManip_FreePdfDocument(IntPtr doc);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_GetEmbeddedFilesNum(IntPtr doc);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PdfManip_GetEmbeddedFileName(IntPtr doc, uint fileIndex);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_GetEmbeddedFileSize(IntPtr doc, uint fileIndex);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_ExtractEmbeddedFile(IntPtr doc, uint fileIndex, byte[] targetBuff, uint targetBuffSize);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_RemoveEmbeddedFile(IntPtr doc, uint fileIndex);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PdfManip_SerializeDocument(IntPtr doc);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_GetBufferSize(IntPtr buff);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PdfManip_ExtractBufferData(IntPtr buff, byte[] targetBuff, uint targetBuffSize);

        [DllImport(PdfManipDllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void PdfManip_FreeBuffer(IntPtr buff);
    }
}
