/*
 * Writes measurement metadata into a stored file's unzipped data. An OxSchemeFile has its scheme's
 * MeasurementParameters replaced and is written back as XML. Any other file is read as a link map,
 * where one parameters entry and one source trace are set for the trace's wavelength, and the map
 * is written back as JSON. Wavelength, backscatter, refractive index, range and averaging time
 * come from OtdrDataKnownBlocks; pulse width and resolution come from MeasurementParameters;
 * SorName names the source trace. The properties must be set before Save is called.
 */
using System.Collections.Generic;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.Site.Tools; // extensions methods
using InventoryProj.Common.PCL.Utils;
using Brasazo.SharedCommons;
using SchemeEditorShared.V2;
using SchemeEditorShared.Serialization.Extensions;

namespace Fiberizer.Dal.Infrastructure.Tools
{
    using SorMathWrapper = Brasazo.SharedCommons.SorMath;

    /// <summary>
    /// Use file/Save as/... to save a trace with specified name and measurement parameters
    /// (default user/temporary files are not effected, this is just asset preparation)
    /// </summary>
    public class TraceMetadataSaver
    {
        /// <summary>
        /// Save as: new name
        /// </summary>
        public string SorName { get; set; }

        /// <summary>
        /// Override default measurement parameters
        /// </summary>
        public MeasurementParameters MeasurementParameters { get; set; }

        /// <summary>
        /// Reference on memory buffer
        /// </summary>
        public Brasazo.SorExaminer.OtdrDataFormat.OtdrDataKnownBlocks OtdrDataKnownBlocks { get; set; }

        /// <summary>
        /// The scheme branch needs only MeasurementParameters. The link map branch also needs
        /// OtdrDataKnownBlocks, and it needs PulseWidth and SamplingResolution to have values.
        /// </summary>
        public void Save(File file)
        {
            if (file is OxSchemeFile)
            {
                var scheme = file.GetUnzippedData().ToScheme();
                scheme.MeasurementParameters = MeasurementParameters;
                file.SetUnzippedData(scheme.ToXmlBytes(), false);
            }
            else
            {
                var wavelength = OtdrDataKnownBlocks.GeneralParameters.NominalWavelength;
                var scatteringCoefficient = OtdrDataKnownBlocks.FixedParameters.BackscatterCoefficient;
                var refractiveIndex = OtdrDataKnownBlocks.FixedParameters.RefractionIndex;
                // Value throws InvalidOperationException when PulseWidth or SamplingResolution is
                // null.
                var pulseWidth = MeasurementParameters.PulseWidth.Value;
                var resolution = MeasurementParameters.SamplingResolution.Value;
                var range = OtdrDataKnownBlocks.FixedParameters.AcquisitionRange;
                // The int cast truncates a fractional averaging time toward zero, so 29.9 becomes
                // 29.
                var measTimeSeconds = (int)OtdrDataKnownBlocks.FixedParameters.AveragingTime;
                var linkMap = file.GetUnzippedData().ToApiLinkMap();
                // Existing entries for this wavelength are removed first, so the link map ends
                // with exactly one parameters entry per saved wavelength.
                linkMap.Parameters.RemoveAll(p => p.Wavelength == wavelength);
                linkMap.Parameters.Add(new ApiLinkMapParameters
                {
                    Wavelength = wavelength,
                    BackscatteringCoeff = scatteringCoefficient,
                    RefractiveIndex = refractiveIndex
                });
                linkMap.PonSplitterRatio = 1;
                // A link map without source traces gets an empty list here, so the RemoveAll and
                // Add below have a list to work on.
                if (linkMap.SourceTraces == null)
                    linkMap.SourceTraces = new List<ApiLinkMapSourceTrace>(1);
                linkMap.SourceTraces.RemoveAll(t => t.Wavelength == wavelength);
                // AcquisitionRange comes from the one-way time range converted to length with the
                // refractive index when that range is non-zero. When the range is zero, it falls
                // back to AcquisitionRangeDistance.
                linkMap.SourceTraces.Add(new ApiLinkMapSourceTrace
                {
                    AcquisitionRange = range != 0
                        ? SorMathWrapper.OwtToLen(range, refractiveIndex)
                        : OtdrDataKnownBlocks.FixedParameters.AcquisitionRangeDistance,
                    BackscatteringCoeff = scatteringCoefficient,
                    MeasurementTime = measTimeSeconds,
                    Name = SorName,
                    OptimalDeadZone = true,
                    PulseWidth = pulseWidth,
                    RefractiveIndex = refractiveIndex,
                    Resolution = resolution,
                    Wavelength = wavelength
                });
                file.SetUnzippedData(linkMap.SerializeToBytesJson(), false);
            }
        }
    }
}
