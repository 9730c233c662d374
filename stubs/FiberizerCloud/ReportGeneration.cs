// The cloud stand-in's report creation: reports/create handed on to the local database's own code (003
// ReportRepository with 005's ReportGenerator and the FlexCel stand-in) over its copy (LocalMirror): the templates and
// the files are put into it for the call, the report is taken out into the project's files under the collection asked,
// related to its files as the local database relates them and listed under its (first) template. The Traces/OTDR and
// paired kinds colour and draw their traces with WPF, which Mono has not: the report code's error is the answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using Fiberizer.Dal.Utils;
using FiberizerShared;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.DataAccessLayer.Context;

namespace FiberizerCloud
{
    public static class ReportGeneration
    {
        public static StoredFile CreateReport(CloudProject project, GenerateReport request)
        {
            var collectionId = request.CollectionId;
            byte[] body;
            List<Tuple<RelationType, Guid>> related;
            lock (LocalMirror.Sync)
            {
                foreach (var template in request.Templates)
                {
                    PutTemplate(project, template.ReportId);
                    template.FileIds.ForEach(id => LocalMirror.PutFile(project, id));
                }
                // The collection is the cloud project's.
                request.CollectionId = null;
                var logger = new WpfApplicationLogger();
                var collections = new CollectionRepository();
                var report = new ReportRepository(SorOperations.Native, collections, new FilesRepository(SorOperations.Native, collections, new DapperContext(), logger), logger)
                    .CreateReport(LocalMirror.Account, request);
                body = report.GetUnzippedData();
                using (var ctx = new OxDataContext())
                {
                    related = ctx.Relations.Where(r => r.LeftFileId == report.Id).ToList().Select(r => Tuple.Create((RelationType)r.Type, r.RightFileId)).ToList();
                    ctx.DoRemoveFiles(ctx.CreateInterceptors(LocalMirror.Account), LocalMirror.Account.AccountId, new List<Guid> { report.Id });
                    ctx.SaveChanges();
                }
            }
            var file = CloudData.AddFile(project, collectionId, request.Name, request.Media == ReportMedia.Pdf ? ".pdf" : ".xlsx", body, null);
            lock (CloudData.Sync)
            {
                file.ReportId = request.Templates[0].ReportId;
                project.Relations.AddRange(related.Select(r => Tuple.Create(r.Item1, file.Meta.Id, r.Item2)));
            }
            return file;
        }

        // The template put into the database (replacing one of its id or name).
        private static void PutTemplate(CloudProject project, Guid reportId)
        {
            FiberizerApi.Shared.Models.ApiReport report;
            byte[] body;
            lock (CloudData.Sync)
            {
                report = project.Reports.Single(r => r.Id == reportId);
                body = project.ReportBodies[reportId];
            }
            using (var ctx = new OxDataContext())
            {
                var interceptors = ctx.CreateInterceptors(LocalMirror.Account);
                ctx.DoRemoveReports(LocalMirror.Account, interceptors, ctx.ReportTemplates.Where(r => r.Id == reportId || r.Name == report.Name).ToList());
                ctx.SaveChanges();
                ctx.DoUploadReport(interceptors, new UploadFileModel { Id = reportId, Name = report.Name, Extension = ".xlsx", ZippedData = ZipUtility.Zip(body) });
                ctx.SaveChanges();
            }
        }
    }
}
