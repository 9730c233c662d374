using Brasazo.FiberizerModel;
using Brasazo.SharedCommons.XmlSerialization;

namespace Brasazo.SorExaminer.DomainModel
{
	/// <summary>The XML body of a bidir file: its BidirData written as the trace model's change sets are (the traces without their points).</summary>
	public static class XmlSerializationContextForBidir
	{
		private static readonly Context Context = XmlSerializationContext.Context.RegisterKnownType<BidirData>();

		public static string ToXml(BidirData bidir)
		{
			return new XmlSerializer(Context).Serialize(bidir);
		}

		public static BidirData FromXml(string xml)
		{
			return new XmlSerializer(Context).Deserialize<BidirData>(xml);
		}
	}
}
