/*
 * Round-trips an analyser result through its text form and a JPEG's metadata: the result is
 * serialized to text, written into a minimal JPEG with JpegExif, parsed back out and turned back
 * into a result whose verdict, scope, analysis index and per-zone defect summary are checked. A
 * second case relabels the image's first segment and checks that a plain string still round-trips.
 */
using System.Collections.Generic;
using Fiberizer.Common.Fiberscope;
using Xunit;

namespace Fiberizer.Tests.Fiberscope
{
    public class FiberscopeResultTests
    {
        [Fact]
        public void Result_text_written_into_a_jpeg_reads_back_with_its_verdict()
        {
            var result = new FiberscopeData
            {
                ADefects = new FiberscopeData.Triplet(0, 1, 0), AScratches = new FiberscopeData.Triplet(0, 0, 0),
                BDefects = new FiberscopeData.Triplet(0, 2, 7), BScratches = new FiberscopeData.Triplet(0, 0, 1),
                DDefects = new FiberscopeData.Triplet(0, 0, 0), DScratches = new FiberscopeData.Triplet(0, 0, 0),
                Scope = FiberscopeData.FiberscopeType.Anritsu, Conclusion = FiberscopeData.AnalyserConclusion.Fail,
                AllowAnalysis = true, Analysis = AnalysisFactory.GetAnalysisParam(AnalysisParamIndex.IECv2ApcSm)
            };
            var jpeg = TestFiles.MinimalJpeg();

            // The JPEG array is passed by ref and the call returns a success flag, which is
            // asserted before the bytes are read back.
            Assert.True(JpegExif.SerializeImageDataToJpeg(ref jpeg, FiberscopeDataHelpers.SerializeFiberscopeData(result)));
            var text = new JpegExif().ParseImageDataFromJpeg(jpeg);
            // Key is the parse's success flag and Value carries the embedded text.
            Assert.True(text.Key);
            var read = FiberscopeDataHelpers.ParseFiberscopeData(text.Value);

            Assert.Equal(FiberscopeData.AnalyserConclusion.Fail, read.Conclusion);
            Assert.Equal(FiberscopeData.FiberscopeType.Anritsu, read.Scope);
            Assert.Equal(AnalysisParamIndex.IECv2ApcSm, read.Analysis.Index);
            // Zone A's defects (0,1,0) pass while zone B's (0,2,7) fail; B's Count holds
            // newline-separated lines, and its first is "7", the triplet's last value.
            Assert.True(read.DefectSummary.ADefects.IsPass);
            Assert.False(read.DefectSummary.BDefects.IsPass);
            Assert.Equal("7", read.DefectSummary.BDefects.Count.Split('\n')[0]);

            // a camera's JPEG, with an EXIF APP1 and no APP0: the text takes the EXIF's place
            var camera = TestFiles.MinimalJpeg();
            // Byte 3 is the low byte of the marker that follows the two-byte SOI, so 0xE1 turns
            // the minimal file's first segment into an APP1.
            camera[3] = 0xE1;
            Assert.True(JpegExif.SerializeImageDataToJpeg(ref camera, "text"));
            Assert.Equal(new KeyValuePair<bool, string>(true, "text"), new JpegExif().ParseImageDataFromJpeg(camera));
        }
    }
}
