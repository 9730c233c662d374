/*
 * Declares the cdecl P/Invoke entry points of the AutomatC native library and loads that library
 * from a folder matched to the process bitness. The functions hand back opaque IntPtr handles to
 * native objects (sor handles, sor data groups, link maps, automatc2 objects and buffers), and
 * callers must release each one through the matching free function. LoadDll has to run before any
 * extern is called so that the library is found under the application's Libs folder;
 * SorAutoAnalyser's constructor does this. Strings crossing the boundary go through the
 * Utf8Marshaler custom marshaler.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NativeFeatures
{
    /// <summary>
    /// The externs return raw handles and leave zero checks to callers such as SorAutoAnalyser and
    /// SorHandle.
    /// </summary>
    internal static class Native
    {
        private const string DllName = "AutomatC.dll";
        private const string DllPath = @"Libs\AutomatC";

        /// <summary>
        /// Both analysis entry points take the whole serialized trace plus its byte length; the Ex
        /// form takes explicit thresholds instead of flagApplayTH.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PerformAnalysis(byte[] traceBuff, uint traceBuffLen, uint flagApplayTH);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PerformAnalysisEx(byte[] traceBuff, uint traceBuffLen, double eventLossThreshold, double reflectanceThreshold, double endOfFiberThreshold);

        /// <summary>
        /// Returns a caller-owned handle, read through GetSorHandleDataPointer and
        /// GetSorHandleDataLen and released with FreeSorHandle, as SorHandle does; SorHandle treats
        /// zero as invalid input.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ApplyFilter(byte[] traceBuff, uint traceBuffLen);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSorHandleDataPointer(IntPtr trace);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetSorHandleDataLen(IntPtr trace);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeSorHandle(IntPtr trace);

        /// <summary>
        /// A sor data group collects traces for BuildLinkMap and is released with FreeSorDataGroup,
        /// separately from the link map built from it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MakeSorDataGroup();

        /// <summary>
        /// direction is 0 for a forward trace and 1 otherwise, as SorAutoAnalyser.BuildLinkMap
        /// passes it; a return of 0 is treated as failure.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AddTraceToSorDataGroup(IntPtr sorDataGroup,
            byte[] traceBuff,
            uint traceBuffLen,
            uint direction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "NativeFeatures.Utf8Marshaler")] string traceName);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeSorDataGroup(IntPtr sorDataGroup);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BuildLinkMap(IntPtr sorDataGroup, double macrobendThreshold);

        /// <summary>
        /// Size-then-copy pair: the caller allocates GetLinkMapDataSize bytes, and
        /// ExtractLinkMapData returns how many it wrote, which must equal that size.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetLinkMapDataSize(IntPtr linkMap);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ExtractLinkMapData(IntPtr linkMap, byte[] targetBuff, uint targetBuffSize);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeLinkMap(IntPtr linkMap);

        /// <summary>
        /// The automatc2 objects used in the shown code are freed with automatc2_FreeObject,
        /// including sor data, serialized buffers, and link map and span handles.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_DeserializeSorData(byte[] traceBuff, uint traceBuffLen);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_SerializeSorData(IntPtr sorData);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern double automatc2_CalcSorDataSpanTotalOrl(IntPtr sorData);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern double automatc2_CalcSorDataSpanTotalLoss(IntPtr sorData);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_FreeObject(IntPtr obj);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_AnalyseSorData(IntPtr sorData, uint applayTH);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_AnalyseSorDataEx(IntPtr sorData, double eventLossThreshold, double reflectanceThreshold, double endOfFiberThreshold);

        /// <summary>
        /// The ByPosition forms take a double position and the ByIndex forms an index;
        /// eventLossIncluded is a C# bool, which P/Invoke marshals as a 4-byte Win32 BOOL by
        /// default.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetSorDataSpanBeginByPosition(IntPtr sorData, double pos, double compensatedLoss, bool eventLossIncluded);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetSorDataSpanBeginByIndex(IntPtr sorData, uint index, double compensatedLoss, bool eventLossIncluded);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetSorDataSpanEndByPosition(IntPtr sorData, double backwardPos, double compensatedLoss, bool eventLossIncluded);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetSorDataSpanEndByIndex(IntPtr sorData, uint backwardIndex, double compensatedLoss, bool eventLossIncluded);

        /// <summary>
        /// A buffer from a Serialize call exposes its size and data pointer; its bytes must be
        /// copied out before the buffer is freed.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint automatc2_GetBufferSize(IntPtr buff);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_GetBufferPtr(IntPtr buff);

        /// <summary>
        /// len is the UTF-8 byte count of the string, not its char count; ChangeLinkMapSpan
        /// computes it with Encoding.UTF8.GetByteCount.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_DeserializeLinkMapFromJson([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "NativeFeatures.Utf8Marshaler")]string buff, int len);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_SerializeLinkMapToJson(IntPtr linkMap);

        /// <summary>
        /// Returns a separate span object; ChangeLinkMapSpan edits that object and then writes it
        /// back with automatc2_SetLinkMapSpanParameters.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr automatc2_GetLinkMapSpanParameters(IntPtr linkMap);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint automatc2_GetLinkMapSpanParametersBeginIndex(IntPtr span);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint automatc2_GetLinkMapSpanParametersEndIndex(IntPtr span);

        /// <summary>
        /// Boolean span flags cross as int, with 1 for true and 0 for false, as ChangeLinkMapSpan
        /// passes them.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersBeginIncludesEventLoss(IntPtr span, int val);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersEndIncludesEventLoss(IntPtr span, int val);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersBeginIndex(IntPtr span, int index);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersEndIndex(IntPtr span, int index);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersBeginCompensatedLoss(IntPtr span, double val);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void automatc2_SetLinkMapSpanParametersEndCompensatedLoss(IntPtr span, double val);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int automatc2_GetLinkMapSpanParametersBeginIncludesEventLoss(IntPtr span);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int automatc2_SetLinkMapSpanParameters(IntPtr linkMap, IntPtr span);

        /// <summary>
        /// Chooses the folder by process bitness, IntPtr.Size being 8 in a 64-bit process. For a
        /// root R this loads R\Libs\AutomatC\x64\AutomatC.dll, or the x86 copy in a 32-bit process,
        /// through DllLoader, which is given both the folder and the file path.
        /// </summary>
        public static void LoadDll(string rootPath)
        {
            var is64 = IntPtr.Size == 8;
            var automatCDir = Path.Combine(rootPath, DllPath, is64 ? "x64" : "x86");
            var automatCPath = Path.Combine(automatCDir, DllName);
            DllLoader.LoadDllWithSatellites(automatCDir, automatCPath);
        }
    }
}
