/*
 * Holds four diameters, one per zone, named like the zones in AnalysisLimits; the values are
 * stored as given, with no check on order or sign.
 */
namespace Fiberizer.Common.Fiberscope
{
    public class FiberDiameters
    {
        public FiberDiameters(double core, double cladding, double adhesive, double contact)
        {
            Core = core;
            Cladding = cladding;
            Adhesive = adhesive;
            Contact = contact;
        }

        public double Core { get; set; }
        public double Cladding { get; set; }
        public double Adhesive { get; set; }
        public double Contact { get; set; }
    }
}
