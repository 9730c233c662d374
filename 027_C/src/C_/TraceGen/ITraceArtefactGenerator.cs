/*
 * Contract for adding artefacts to a linear-scale points array; each nullable coefficient enables
 * one artefact kind when set.
 */
namespace TraceGen
{
    public interface ITraceArtefactGenerator
    {
        double? TailCoefficient { get; set; }
        double? BeardCoefficient { get; set; }
        double? DropCoefficient { get; set; }
        double? PolarizationCoefficient { get; set; }

        void Generate(double[] linearPoints, double oneWayTimeResolution, double oneWayTimePulseLength);
    }
}
