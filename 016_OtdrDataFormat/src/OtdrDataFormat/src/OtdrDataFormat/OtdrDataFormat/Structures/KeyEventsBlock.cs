using System.Linq;
using Brasazo.SharedCommons.SorSerialization;
using Brasazo.SorExaminer.OtdrDataFormat.IO;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Key Events (KeyEvents). </summary>
    public sealed class KeyEventsBlock
    {
        [Revision(200)] [Expected("KeyEvents")] public string Id;
        [Revision(100)] [SerializeAs(typeof(short))] public int EventCount;
        [Revision(100)] [SerializeAs(typeof(KeyEvent[]), SizeFieldName = nameof(EventCount))] public KeyEvent[] KeyEvents = new KeyEvent[0];
        [Revision(100)] [SerializeAs(typeof(int))] [ScaleConverter(1000)] public double EndToEndLoss;
        [Revision(100)] [SerializeAs(typeof(int[]), FixedSize = 2)] public int[] EndToEndMarkerPositions = new int[2];
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(1000)] public double OpticalReturnLoss;
        [Revision(100)] [SerializeAs(typeof(int[]), FixedSize = 2)] public int[] OpticalReturnLossMarkerPositions = new int[2];

        /// <summary>   The key events, under the name the Sor-to-Otdr profile writes. </summary>
        public KeyEvent[] KeyEventsAray
        {
            get { return KeyEvents; }
            set { KeyEvents = value; }
        }

        // Named by the AutoMapper profiles, not stored in the block.
        public int Revision { get; set; }
        public double UserOffset { get; set; }
        public double UserOffsetDistance { get; set; }
        public int EventTypeTableCount { get; set; }
        public string[] EventTypeTables { get; set; }

        public static KeyEventsBlock Default => new KeyEventsBlock();
    }

    /// <summary>   A key event. The lead-in attenuation is held in dB per owt (stored in dB/km). </summary>
    public sealed class KeyEvent
    {
        [Revision(100)] [SerializeAs(typeof(short))] public int Index;
        [Revision(100)] public int EventPropagationTime;
        [Revision(100)] [SerializeAs(typeof(short))] [ScaleConverter(1000)] [FixAttenuation] public double LeadInFiberAttenuationCoefficient;
        [Revision(100)] [SerializeAs(typeof(short))] [ScaleConverter(1000)] public double EventLoss;
        [Revision(100)] [SerializeAs(typeof(int))] [ScaleConverter(1000)] public double EventReflectance;
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 6)] public string EventCode;
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public LossMeasurementTechnique LossMeasurementTechnique;
        [Revision(200)] [SerializeAs(typeof(int[]), FixedSize = 5)] public int[] MarkerLocations = new int[5];
        [Revision(100)] public string Comment;

        /// <summary>   The marker locations M1..M5, as the Sor-to-Otdr profile writes them. </summary>
        public double[] Markers
        {
            get { return MarkerLocations.Select(m => (double)m).ToArray(); }
            set { MarkerLocations = value.Select(m => (int)m).ToArray(); }
        }
    }
}
