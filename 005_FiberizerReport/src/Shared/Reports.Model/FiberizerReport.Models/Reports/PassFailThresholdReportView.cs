/*
 * Exposes the OTDR pass/fail thresholds for one wavelength to a report. Each threshold property
 * asks the settings object on every read, passing the stored wavelength, so the values follow any
 * change to those settings. The fiber length comes in a kilometre form read from the settings and
 * a virtual form marked RespectDistanceUnit, with its unit.
 */
using System.Runtime.CompilerServices;
using FiberizerReport.Interception;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerReport
{
    public class PassFailThresholdReportView
    {
        private readonly IOtdrThresholdCheckerSettings _chekerSettings;
        private readonly int _waveLength;

        public PassFailThresholdReportView(IOtdrThresholdCheckerSettings chekerSettings, int waveLength)
        {
            _chekerSettings = chekerSettings;
            _waveLength = waveLength;
        }

        public double ConnectorLossThreshold
        {
            get { return _chekerSettings.GetConnectorLoss(_waveLength); }
        }

        public double SpliceLossThreshold
        {
            get { return _chekerSettings.GetSpliceLoss(_waveLength); }
        }

        public double ReflectanceThreshold
        {
            get { return _chekerSettings.GetReflectance(_waveLength); }
        }

        public double AttenuationThreshold
        {
            get { return _chekerSettings.GetAttenuation(_waveLength); }
        }

        public double TotalLossThreshold
        {
            get { return _chekerSettings.GetTotalLoss(_waveLength);}
        }

        public double TotalORLThreshold
        {
            get { return _chekerSettings.GetTotalOrl(_waveLength); }
        }
        /// <summary>
        /// This is a getter-only auto-property, so as declared it returns 0 and only an override
        /// can supply a value; the settings value is FiberLenghtThresholdKm.
        /// </summary>
        [RespectDistanceUnit]
        public virtual double FiberLenghtThreshold { get; }

        public virtual string FiberLenghtThresholdUnit { get; set; }

        public double FiberLenghtThresholdKm
        {
            get { return _chekerSettings.GetFiberLenght(_waveLength); }
        }
    }
}
