using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Data Points (DataPts): the trace, in groups of points with their own scale factor. </summary>
    public sealed class DataPointsBlock
    {
        [Revision(200)] [Expected("DataPts")] public string Id;
        [Revision(100)] public int TotalPointsCount;
        [Revision(100)] [SerializeAs(typeof(short))] public int GroupsCount;
        [Revision(100)] [SerializeAs(typeof(DataPointsGroup[]), SizeFieldName = nameof(GroupsCount))] public DataPointsGroup[] DataPointGroups = new DataPointsGroup[0];

        public static DataPointsBlock Default => null;
    }

    /// <summary>   Points of a group: level in dB = -1e-6 * point * ScaleFactor. </summary>
    public sealed class DataPointsGroup
    {
        [Revision(100)] public int PointsCount;
        [Revision(100)] [SerializeAs(typeof(short))] public int ScaleFactor = 1000;
        [Revision(100)] [SerializeAs(typeof(ushort[]), SizeFieldName = nameof(PointsCount))] public ushort[] Points = new ushort[0];
    }
}
