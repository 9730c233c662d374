/*
 * Runs the AutomatC operations on serialized .sor trace bytes and returns serialized results. Each
 * public method turns managed input into a native object (sor data, sor handle, sor data group or
 * link map) and calls the native operations in order. It then copies the result out through
 * CopyPtrBytes or a size-then-extract call and frees the native objects in a finally block or
 * using statement. Analyze picks the analysis mode from AnalyzeSettings and then applies span
 * limits. ChangeLinkMapSpan reloads a link map from JSON, patches only the given span fields and
 * serializes it again. The constructor loads the native library, so an instance must exist before
 * any of these calls.
 */
using System;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FiberizerShared;

namespace NativeFeatures
{
    internal class SorAutoAnalyser
    {
        public SorAutoAnalyser(string rootPath)
        {
            Native.LoadDll(rootPath);
        }

        public byte[] Filter(byte[] sorData)
        {
            // SorHandle.Filter throws on invalid input; the using block frees the native result
            // even if copying fails.
            using (var sorHandle = SorHandle.Filter(sorData))
            {
                return sorHandle.GetData();
            }
        }

        public string BuildLinkMap(List<SorTraceInfo> traces, double macrobendThreshold)
        {
            var linkMap = IntPtr.Zero;
            var sorDataGroup = IntPtr.Zero;
            try
            {
                sorDataGroup = Native.MakeSorDataGroup();
                if (sorDataGroup == IntPtr.Zero)
                {
                    throw new Exception("Can't create sorDataGroup");
                }

                foreach (var trace in traces)
                {
                    // Forward traces pass direction 0 and all others 1. Traces are added in list
                    // order, and a zero return stops the build with an exception.
                    if(Native.AddTraceToSorDataGroup(sorDataGroup, trace.Data, 
                        (uint)trace.Data.Length, 
                        (uint)(trace.Direction == SorTraceInfo.TraceDirection.Forward ? 0 : 1),
                        trace.Name) == 0)
                    {
                        throw new Exception("Can't add trace to sorDataGroup");
                    }
                }

                linkMap = Native.BuildLinkMap(sorDataGroup, macrobendThreshold);

                if (linkMap == IntPtr.Zero)
                {
                    throw new Exception("Can't build linkmap");
                }

                var data = ExtractLinkMap(linkMap);
                return System.Text.Encoding.UTF8.GetString(data);
            }
            finally
            {
                // Both handles are freed independently, so a failure after the group was created
                // still releases it.
                if (sorDataGroup != IntPtr.Zero)
                {
                    Native.FreeSorDataGroup(sorDataGroup);
                }
                
                if (linkMap != IntPtr.Zero)
                {
                   Native.FreeLinkMap(linkMap);
                }
            }
        }

        private byte[] ExtractLinkMap(IntPtr linkMap)
        {
            if (linkMap == IntPtr.Zero)
            {
                throw new Exception("Can't get linkmap");
            }

            // Asks for the size first, then copies into an array of exactly that size; a zero size
            // or a short copy throws.
            var sizeBytes = Native.GetLinkMapDataSize(linkMap);
            if (sizeBytes == 0)
            {
                throw new Exception("Can't get linkmap data size");
            }

            var data = new byte[(int)sizeBytes];
            var extracted = Native.ExtractLinkMapData(linkMap, data, sizeBytes);
            if (extracted == Failed || extracted != sizeBytes)
            {
                throw new Exception("Can't get linkmap data");
            }

            return data;
        }

        public byte[] Analyze(byte[] data, AnalyzeSettings settings)
        {
            // A zero handle means deserialization failed and is reported as bad argument data
            // before anything needs freeing.
            var sorHandle = Native.automatc2_DeserializeSorData(data, (uint)data.Length);
            if (sorHandle == IntPtr.Zero)
            {
                throw new ArgumentException("Cannot perform analyze: sor data is probably invalid.");
            }
            
            try
            {
                // Analysis runs first, then span limits are applied, and only then is the data
                // serialized; the sor object is freed in every case.
                ApplyAnalyze(sorHandle, settings);
                SetSpan(sorHandle, settings);

                return GetSorResult(sorHandle);
            }
            finally
            {
                Native.automatc2_FreeObject(sorHandle);
            }
        }

        public string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters)
        {
            // The length passed is the UTF-8 byte count, e.g. 2 for "é" rather than its 1 char, to
            // match the bytes the UTF-8 marshaler hands over.
            using (var loadedLinkMap = new HandleDisposer(Native.automatc2_DeserializeLinkMapFromJson(json, System.Text.Encoding.UTF8.GetByteCount(json))))
            {
                using (var span = new HandleDisposer(Native.automatc2_GetLinkMapSpanParameters(loadedLinkMap.Handle)))
                {
                    // Each field is written only when it has a value, so unset parameters leave
                    // the span as it was read from the link map.
                    if (parameters.BeginIncludesEventLoss.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersBeginIncludesEventLoss(span.Handle, parameters.BeginIncludesEventLoss.Value ? 1 : 0);
                    }

                    if (parameters.EndIncludesEventLoss.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersEndIncludesEventLoss(span.Handle, parameters.EndIncludesEventLoss.Value ? 1 : 0);
                    }

                    if (parameters.BeginIndex.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersBeginIndex(span.Handle, parameters.BeginIndex.Value);
                    }

                    if (parameters.EndIndex.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersEndIndex(span.Handle, parameters.EndIndex.Value);
                    }

                    if (parameters.BeginCompensatedLoss.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersBeginCompensatedLoss(span.Handle, parameters.BeginCompensatedLoss.Value);
                    }

                    if (parameters.EndCompensatedLoss.HasValue)
                    {
                        Native.automatc2_SetLinkMapSpanParametersEndCompensatedLoss(span.Handle, parameters.EndCompensatedLoss.Value);
                    }


                    // The edited span is written back to the link map before the map is
                    // serialized.
                    Native.automatc2_SetLinkMapSpanParameters(loadedLinkMap.Handle, span.Handle);
                    // The nested using blocks dispose in reverse order: serialized buffer, then
                    // span, then link map, each through automatc2_FreeObject.
                    using (var serializedLinkMap = new HandleDisposer(Native.automatc2_SerializeLinkMapToJson(loadedLinkMap.Handle)))
                    {
                        var length = Native.automatc2_GetBufferSize(serializedLinkMap.Handle);
                        var data = CopyPtrBytes(Native.automatc2_GetBufferPtr(serializedLinkMap.Handle), length);
                        return System.Text.Encoding.UTF8.GetString(data);
                    }
                }
            }
        }

        private byte[] GetSorResult(IntPtr sorHandle)
        {
            // Serializes the sor data into a native buffer, copies its bytes into a managed array,
            // and frees the buffer even if the copy throws.
            var bufferHandle = Native.automatc2_SerializeSorData(sorHandle);
            try
            {
                var length = Native.automatc2_GetBufferSize(bufferHandle);
                return CopyPtrBytes(Native.automatc2_GetBufferPtr(bufferHandle), length);
            }
            finally 
            {
                Native.automatc2_FreeObject(bufferHandle);
            }
        }

        /// <summary>
        /// Shared with SorHandle. A zero length throws, so an empty native result is never returned
        /// as an empty array; Marshal.Copy takes an int count, so the length must fit in int.
        /// </summary>
        public static byte[] CopyPtrBytes(IntPtr source, uint length)
        {
            if (length == 0)
            {
                throw new InvalidOperationException("Invalid source or length");
            }
            
            var result = new byte[(int)length];
            if (length > int.MaxValue)
            {
                throw new InvalidOperationException($"Data for sor handle is too long: {length}, max is {int.MaxValue}");
            }

            Marshal.Copy(source, result, 0, (int) length);
            return result;
        }

        private const uint Failed = 0;
        /// <summary>
        /// Picks one analysis mode by priority: CustomThresholds when set, else thresholds stored
        /// in the sor (flag 1), else automatic thresholds (flag 0). With CustomThresholds set and
        /// UseThresholdsFromSor true, the custom values win; if no mode is selected, it throws.
        /// </summary>
        private static void ApplyAnalyze(IntPtr sorHandle, AnalyzeSettings settings)
        {
            if (settings.CustomThresholds != null)
            {
                Native.automatc2_AnalyseSorDataEx(sorHandle, settings.CustomThresholds.EventLossThreshold, settings.CustomThresholds.ReflectanceThreshold, settings.CustomThresholds.EndOfFiberThreshold);
            }
            else if (settings.UseThresholdsFromSor)
            {
                Native.automatc2_AnalyseSorData(sorHandle, 1);
            }
            else if (settings.UseAutoThresholds)
            {
                Native.automatc2_AnalyseSorData(sorHandle, 0);
            }
            else
            {
                throw new ArgumentException(nameof(settings));
            }
        }

        /// <summary>
        /// Applies the begin and end limits with zero compensated loss and event loss excluded. For
        /// each limit an Index wins over a Position; e.g. SpanBegin with Index 3 and Position 120
        /// calls only BeginByIndex with 3. A Position first resets the limit by index 0 and then
        /// sets it by position. A null limit leaves that end untouched.
        /// </summary>
        private static void SetSpan(IntPtr sorHandle, AnalyzeSettings settings)
        {
            const double compensatedLoss = 0;
            const bool eventLossIncluded = false;

            if (settings?.SpanBegin?.Index != null)
            {
                Native.automatc2_SetSorDataSpanBeginByIndex(
                 sorHandle,
                 (uint)settings.SpanBegin.Index.Value,
                 compensatedLoss,
                 eventLossIncluded);
            }
            else if (settings?.SpanBegin?.Position != null)
            {
                Native.automatc2_SetSorDataSpanBeginByIndex(
                 sorHandle,
                 0,
                 compensatedLoss,
                 eventLossIncluded);

                Native.automatc2_SetSorDataSpanBeginByPosition(
                sorHandle,
                settings.SpanBegin.Position.Value,
                compensatedLoss,
                eventLossIncluded);
            }

            // ReverseSpanEnd is handled the same way through the End functions, whose index and
            // position arguments are named backward.
            if (settings?.ReverseSpanEnd?.Index !=null)
            {
                Native.automatc2_SetSorDataSpanEndByIndex(
                 sorHandle,
                (uint)settings.ReverseSpanEnd.Index.Value,
                 compensatedLoss,
                 eventLossIncluded);
            }
            else if (settings?.ReverseSpanEnd?.Position != null)
            {
                Native.automatc2_SetSorDataSpanEndByIndex(
                 sorHandle,
                 0,
                 compensatedLoss,
                 eventLossIncluded);

                Native.automatc2_SetSorDataSpanEndByPosition(
                  sorHandle,
                settings.ReverseSpanEnd.Position.Value,
                 compensatedLoss,
                 eventLossIncluded);
            }
        }

        /// <summary>
        /// Deserializes the trace, reads the span total ORL and total loss from the native object,
        /// and frees it whether or not the calculations succeed.
        /// </summary>
        public SorCalculateData SorCalculate(byte[] data)
        {
            var sorHandle = Native.automatc2_DeserializeSorData(data, (uint)data.Length);
            if (sorHandle == IntPtr.Zero)
            {
                throw new ArgumentException("Cannot perform sor calculate: sor data is probably invalid.");
            }

            try
            {
                var spanTotalOrl = Native.automatc2_CalcSorDataSpanTotalOrl(sorHandle);
                var spanTotalLoss = Native.automatc2_CalcSorDataSpanTotalLoss(sorHandle);
                return new SorCalculateData {Orl = spanTotalOrl, TotalLoss = spanTotalLoss};
            }
            finally
            {
                Native.automatc2_FreeObject(sorHandle);
            }
        }
    }
}
