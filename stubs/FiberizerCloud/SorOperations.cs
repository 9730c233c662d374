// The cloud stand-in's work on SOR bodies, as the local database does it (003 FilesRepository,
// OperationRepository): analysis, filtering, change sets and link maps through the program's native features in process
// (014's NativeFeaturesWrapper, as the local tests use it), the properties common to several SORs and their bulk change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.Tools;
using SchemeEditorShared.V2.Serialization.Extensions;

namespace FiberizerCloud
{
    public static class SorOperations
    {
        public static INativeFeatures Native { get; } = new NativeFeatures.NativeFeaturesWrapper();

        private static StoredFile Sor(CloudProject project, Guid sorId)
        {
            var file = CloudData.FindFile(project, sorId);
            return file?.Meta.Type == "sor" ? file : throw new ArgumentException("There is no SOR file with the provided GUID");
        }

        private static void SetBody(StoredFile file, byte[] body)
        {
            lock (CloudData.Sync)
            {
                file.Body = body;
                file.Meta.LastModifiedDate = DateTime.UtcNow;
            }
        }

        public static byte[] Filter(byte[] body) => Native.Filter(body);

        public static byte[] Analyze(CloudProject project, Guid sorId, AnalyzeSettings settings) => Native.Analyze(Sor(project, sorId).Body, settings);

        public static void AnalyzeFiles(CloudProject project, IEnumerable<Guid> fileIds, AnalyzeSettings settings)
        {
            foreach (var file in fileIds.Select(id => CloudData.FindFile(project, id)).Where(f => f?.Meta.Type == "sor"))
                SetBody(file, Native.Analyze(file.Body, settings));
        }

        public static string AnalyzedChangeSet(CloudProject project, Guid sorId, string changeSet, AnalyzeSettings settings)
        {
            var sorData = Sor(project, sorId).Body.ToSorData();
            sorData.UpdateWithChangeSet(changeSet);
            return Native.Analyze(sorData.ToBytes(), settings).ToSorData().ToFiberizerModel().ToChangeSet();
        }

        public static SorCalculateData ApplyChangeSet(CloudProject project, Guid sorId, string changeSet)
        {
            var file = Sor(project, sorId);
            var sorData = file.Body.ToSorData();
            sorData.UpdateWithChangeSet(changeSet ?? throw new ArgumentNullException(nameof(changeSet)));
            var result = Native.SorCalculate(sorData.ToBytes());
            sorData.KeyEvents.OpticalReturnLoss = result.Orl;
            SetBody(file, sorData.ToBytes());
            return result;
        }

        public static string BuildLinkMap(CloudProject project, List<Guid> sorIds, double macrobendThreshold)
        {
            return Native.BuildLinkMap(sorIds.Select(id => Sor(project, id)).Select(f => new SorTraceInfo
            {
                Name = f.Meta.Name,
                Data = f.Body,
                Direction = SorTraceInfo.TraceDirection.Forward
            }).ToList(), macrobendThreshold);
        }

        // The bidir file of two traces of a fibre (BidirGenerator.GenerateBidir), related to them.
        public static Guid GenerateBidir(CloudProject project, Guid? collectionId, BidirSource source)
        {
            var firstData = Sor(project, source.ABTraceId).Body.ToSorData().ToFiberizerModel();
            var secondData = Sor(project, source.BATraceId).Body.ToSorData().ToFiberizerModel();
            var bidir = new BidirData
            {
                EventsMatchingThreshold = firstData.GetEventsMatchingThresholdInKm(),
                First = firstData,
                RedefinedFirst = new RedefinedSorData { RefractionIndex = firstData.RefractionIndex, UserOffsetDistance = firstData.UserOffsetDistance / 1000 },
                Second = secondData,
                RedefinedSecond = new RedefinedSorData { RefractionIndex = secondData.RefractionIndex, UserOffsetDistance = secondData.UserOffsetDistance / 1000 }
            };
            bidir.KeyEvents = new BidirAnalysis(bidir).GetAveragedEvents();
            var file = CloudData.AddFile(project, collectionId, source.Name, "bidir", Encoding.UTF8.GetBytes(XmlSerializationContextForBidir.ToXml(bidir)), null);
            lock (CloudData.Sync)
            {
                project.Relations.Add(Tuple.Create(RelationType.BidirHasFirst, file.Meta.Id, source.ABTraceId));
                project.Relations.Add(Tuple.Create(RelationType.BidirHasSecond, file.Meta.Id, source.BATraceId));
            }
            return file.Meta.Id;
        }

        // The network scheme of a SOR or a link map (NotInTheRepository.GenerateOxScheme), related to it.
        public static Guid GenerateOxScheme(CloudProject project, Guid? collectionId, string name, Guid sourceFileId)
        {
            var source = CloudData.FindFile(project, sourceFileId) ?? throw new ArgumentException("No such file");
            var scheme = source.Meta.Type == "sor" ? source.Body.ToSorData().ToFiberizerModel().ToOxScheme()
                : source.Meta.Type == "lmap" ? source.Body.ToApiLinkMap().ToOxScheme()
                : throw new InvalidOperationException("Can only work for SorFile or LinkMapFile");
            return CloudData.AddDerivedFile(project, collectionId, name, "oxscheme", scheme.ToXmlBytes(), RelationType.SchemeHasFile, new[] { sourceFileId });
        }

        // The template SOR's events applied to the SORs, the inverted ones from the other end (OperationRepository.TemplateFiles).
        public static void TemplateFiles(CloudProject project, Guid templateId, List<Guid> toDirectIds, List<Guid> toInvertIds, OtherEndInfo otherEndInfo, PonInfo ponInfo)
        {
            toDirectIds = toDirectIds ?? new List<Guid>();
            toInvertIds = toInvertIds ?? new List<Guid>();
            var template = new EventsTemplate(Sor(project, templateId).Body.ToSorData().ToFiberizerModel(), otherEndInfo, ponInfo);
            foreach (var file in toDirectIds.Concat(toInvertIds).Select(id => Sor(project, id)).ToList())
            {
                var sorData = file.Body.ToSorData().ToFiberizerModel();
                template.Apply(sorData, toInvertIds.Contains(file.Meta.Id));
                SetBody(file, sorData.ToBytes());
            }
        }

        // The wavelengths of the optical tester files' tables (FilesRepository.GetWavelengthsFromOltsFiles).
        public static List<string> GetWavelengthsFromOltsFiles(CloudProject project, List<Guid> fileIds)
        {
            return CloudData.Query(project, f => fileIds.Contains(f.Meta.Id), new[] { "oxlts" }, null)
                .SelectMany(f => f.Body.ToApiOlts().Tables.SelectMany(t => t.Rows.Select(pair => pair.Key)))
                .Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
        }

        // The properties all the SORs share (null where they differ), as FilesRepository.GetSorCommonProperties gives them.
        public static ApiSorCommonProperties GetCommonProperties(CloudProject project, List<Guid> fileIds)
        {
            var blocks = fileIds.Select(id => Sor(project, id).Body.ToSorData()).ToList();
            var models = blocks.Select(b => b.ToFiberizerModel()).ToList();
            T Common<T>(Func<OtdrDataKnownBlocks, T> value) where T : class => blocks.All(b => Equals(value(b), value(blocks[0]))) ? value(blocks[0]) : null;
            T? CommonValue<T>(Func<OtdrDataKnownBlocks, T> value) where T : struct => blocks.All(b => Equals(value(b), value(blocks[0]))) ? value(blocks[0]) : (T?)null;
            var result = new ApiSorCommonProperties
            {
                Job = Common(b => b.IitParameters.Job),
                Cable = Common(b => b.GeneralParameters.CableId),
                Fiber = Common(b => b.GeneralParameters.FiberId),
                Trace = Common(b => b.IitParameters.Group),
                FiberType = Common(b => b.GeneralParameters.FiberType.ToString()),
                OriginatingLocation = Common(b => b.GeneralParameters.OriginatingLocation),
                TerminatingLocation = Common(b => b.GeneralParameters.TerminatingLocation),
                FiberStatus = Common(b => b.GeneralParameters.LineStatus.ToString()),
                TraceType = Common(b => b.FixedParameters.TraceType.ToString()),
                CableCode = Common(b => b.GeneralParameters.CableCode),
                Operator = Common(b => b.GeneralParameters.Operator),
                Comment = Common(b => b.GeneralParameters.Comment),
                EventLossThreshold = CommonValue(b => b.FixedParameters.EventLossThreshold),
                ReflectanceThreshold = CommonValue(b => b.FixedParameters.ReflectanceThreshold),
                EndOfFiberThreshold = CommonValue(b => b.FixedParameters.EndOfFiberThreshold),
                RefractionIndex = CommonValue(b => b.FixedParameters.RefractionIndex),
                BackscatterCoefficient = CommonValue(b => b.FixedParameters.BackscatterCoefficient),
                SpanBeginIncludesEventLoss = CommonValue(b => b.IitParameters.SpanBeginIncludesEventLoss),
                SpanEndIncludesEventLoss = CommonValue(b => b.IitParameters.SpanEndIncludesEventLoss),
                MinMergedEventsLength = models.Min(m => m.KeyEvents.ToMergedEvents().Count)
            };
            int BeginIndex(SorData m) => m.KeyEvents[m.Span.BeginIndex].MergedEventIndex;
            int ReversedEndIndex(SorData m) => m.Span.ReverseIndex(m.KeyEvents[m.Span.EndIndex].MergedEventIndex, m.KeyEvents.ToMergedEvents().Count);
            if (models.All(m => BeginIndex(m) == BeginIndex(models[0])))
                result.MergedEventBeginIndex = BeginIndex(models[0]);
            if (models.All(m => ReversedEndIndex(m) == ReversedEndIndex(models[0])))
                result.MergedEventReversedEndIndex = ReversedEndIndex(models[0]);
            return result;
        }

        // The change applied to every SOR by the local database's own FilesRepository.ApplyChangesetTo{Otdr,Sor}Data.
        public static void SetCommonProperties(CloudProject project, List<Guid> sorIds, ApiSorCommonProperties changeset)
        {
            var toOtdrData = typeof(Fiberizer.Dal.FilesRepository).GetMethod("ApplyChangesetToOtdrData", BindingFlags.NonPublic | BindingFlags.Static);
            var toSorData = typeof(Fiberizer.Dal.FilesRepository).GetMethod("ApplyChangesetToSorData", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var file in sorIds.Select(id => Sor(project, id)))
            {
                var data = file.Body.ToSorData();
                toOtdrData.Invoke(null, new object[] { data, changeset });
                var sorData = data.ToFiberizerModel();
                toSorData.Invoke(null, new object[] { sorData, changeset });
                SetBody(file, sorData.ToBytes());
            }
        }
    }
}
