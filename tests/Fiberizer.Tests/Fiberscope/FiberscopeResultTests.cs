using Fiberizer.Common.Fiberscope;
using Xunit;

namespace Fiberizer.Tests.Fiberscope
{
    public class FiberscopeResultTests
    {
        // SOI, a JFIF APP0 block, a start of scan with two bytes of data, EOI
        private static byte[] MinimalJpeg() => new byte[]
        {
            0xFF, 0xD8,
            0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
            0xFF, 0xDA, 0x00, 0x08, 1, 1, 0, 0, 0x3F, 0, 0x12, 0x34,
            0xFF, 0xD9
        };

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
            var jpeg = MinimalJpeg();

            Assert.True(JpegExif.SerializeImageDataToJpeg(ref jpeg, FiberscopeDataHelpers.SerializeFiberscopeData(result)));
            var text = new JpegExif().ParseImageDataFromJpeg(jpeg);
            Assert.True(text.Key);
            var read = FiberscopeDataHelpers.ParseFiberscopeData(text.Value);

            Assert.Equal(FiberscopeData.AnalyserConclusion.Fail, read.Conclusion);
            Assert.Equal(FiberscopeData.FiberscopeType.Anritsu, read.Scope);
            Assert.Equal(AnalysisParamIndex.IECv2ApcSm, read.Analysis.Index);
            Assert.True(read.DefectSummary.ADefects.IsPass);
            Assert.False(read.DefectSummary.BDefects.IsPass);
            Assert.Equal("7", read.DefectSummary.BDefects.Count.Split('\n')[0]);
        }
    }
}
