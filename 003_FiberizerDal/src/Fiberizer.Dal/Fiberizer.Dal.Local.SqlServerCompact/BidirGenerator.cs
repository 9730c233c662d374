/*
 * Merges two SOR trace files into one bidirectional result. Each file is unzipped, parsed and
 * converted to the analysis model, and the pair is averaged into key events. The result is
 * serialized to UTF-8 XML in a new file entity, passed to the interceptors and added to the
 * context. No save happens here.
 */
using System.Text;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Fiberizer.Dal
{
	public class BidirGenerator
	{
		private readonly OxDataContext _ctx;
		private readonly ODataInterceptors _interceptors;

		public BidirGenerator(OxDataContext ctx, ODataInterceptors interceptors)
		{
			_ctx = ctx;
			_interceptors = interceptors;
		}


		public BidirFile GenerateBidir(string name, SorFile firstSor, SorFile secondSor)
		{
			var unzippedFirst = firstSor.GetUnzippedData();
			var sorDataKnownBlocks = unzippedFirst.ToSorData();

			var second = secondSor.GetUnzippedData();
			var data2 = second.ToSorData();



			var firstData = sorDataKnownBlocks.ToFiberizerModel();
			var secondData = data2.ToFiberizerModel();



			// Both redefined copies keep the source refraction index and divide the user offset by
			// 1000, so 2500 becomes 2.5. The matching threshold comes from the first trace alone.
			var bidir = new BidirData
			{
				EventsMatchingThreshold = firstData.GetEventsMatchingThresholdInKm(),
				First = firstData,
				RedefinedFirst = new RedefinedSorData
				{
					RefractionIndex = firstData.RefractionIndex,
					UserOffsetDistance = firstData.UserOffsetDistance / 1000
				},
				Second = data2.ToFiberizerModel(),
				RedefinedSecond = new RedefinedSorData
				{
					RefractionIndex = secondData.RefractionIndex,
					UserOffsetDistance = secondData.UserOffsetDistance / 1000
				},
			};

			// Runs after the initializer because the analysis takes the finished bidir object.
			bidir.KeyEvents = new BidirAnalysis(bidir).GetAveragedEvents();

			var file = new BidirFile
			{
				FileBody = new FileBody(),
				Name = name,
			};
			file.SetUnzippedData(Encoding.UTF8.GetBytes(XmlSerializationContextForBidir.ToXml(bidir)), false);

			_interceptors.OnAddBidirFile(file, firstSor, secondSor, true);

			// Only attaches the file; the caller must call SaveChanges to persist it.
			_ctx.Files.Add(file);

			return file;
		}
	}
}
