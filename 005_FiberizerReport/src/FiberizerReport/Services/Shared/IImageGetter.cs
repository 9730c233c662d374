/*
 * Contract for producing image bytes from one or more trace inputs: single, span, bidirectional
 * (two inputs), comparison and geo-map views.
 */
using System.Collections.Generic;

namespace FiberizerReport
{
    public interface IImageGetter
    {
        byte[] Get(ImageGetterInput input);

        byte[] GetSpan(ImageGetterInput input);

        byte[] GetBidir(ImageGetterInput ab, ImageGetterInput ba);

        byte[] GetCompare(List<ImageGetterInput> inputs);

        byte[] GetGeoMap(ImageGetterInput input);
    }
}
