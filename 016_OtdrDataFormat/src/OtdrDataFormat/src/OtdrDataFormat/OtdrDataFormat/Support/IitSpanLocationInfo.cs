using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Support
{
    /// <summary>   Where a span ends: how it is defined, the value, and the length of this record in bytes. </summary>
    public struct IitSpanLocationInfo
    {
        [Revision(100)] [SerializeAs(typeof(int))] public IitSpanDefinitionMethod SpanDefinitionMethod;
        [Revision(100)] public int Value;
        [Revision(100)] public int Length;
    }
}
