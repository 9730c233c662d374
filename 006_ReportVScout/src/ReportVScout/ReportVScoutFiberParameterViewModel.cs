/*
 * Holds one fiber section's length and loss at a wavelength and derives its attenuation as loss
 * per length. Init runs the calculation and returns the same instance, so it can be chained after
 * an object initializer.
 */
using System;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutFiberParameterViewModel
    {
        /// <summary>
        /// A loss or length whose absolute value is below this counts as zero.
        /// </summary>
        private const double Tolerance = 0.00000001;

        public int Wavelength { get; set; }
        public double SectionLength { get; set; }
        public double? SectionLoss { get; set; }
        public double? SectionAttenuation { get; set; }
        public bool SectionAttenationIsValid { get; set; }

        public ReportVScoutFiberParameterViewModel Init()
        {
            CalculateSectionAttenuation();
            return this;
        }

        public void CalculateSectionAttenuation()
        {
            if (!SectionLoss.HasValue)
            {
                SectionAttenuation = null;
            }
            else if (Math.Abs(SectionLoss.Value) < Tolerance)
            {
                SectionAttenuation = 0;
            }
            else if (Math.Abs(SectionLength) < Tolerance)
            {
                // A nonzero loss over a zero length gives signed infinity, e.g. loss 0.5 and
                // length 0 give +∞.
                SectionAttenuation = SectionLoss < 0 ? double.NegativeInfinity : double.PositiveInfinity;
            }
            else
            {
                // E.g. loss 0.6 over length 2.0 gives 0.3.
                SectionAttenuation = SectionLoss / SectionLength;
            }
        }
    }
}
