using System.Collections.Generic;
using System.Linq;

namespace FiberizerReport
{
    // What all traces of an OTDR report share: one image of them all.
    internal sealed class SorReportCommon
    {
        private readonly IImageGetter _imageGetter;
        private readonly List<SorDataReportView> _traces;
        private byte[] _image;

        public SorReportCommon(IImageGetter imageGetter, List<SorDataReportView> traces)
        {
            _imageGetter = imageGetter;
            _traces = traces;
        }

        public byte[] Image => _image ?? (_image = _imageGetter.GetCompare(_traces.Select(t => t.GetImageGetterInput()).ToList()));
    }
}
