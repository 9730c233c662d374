/*
 * Manages report templates and turns them into generated report files. Built-in templates,
 * recognised by their reserved ids, are read-only here; per-project templates can be uploaded,
 * renamed, re-bodied and removed. To build a report, DoBuildReport loads each requested template
 * and the measurement files it names, converts those files into typed inputs for one shared
 * ReportGenerator, and then runs the generator once under the requested culture. CreateReport then
 * stores the output as an Excel or PDF file linked to the templates and source files, while
 * BuildReport only returns the bytes. Each public call opens and disposes its own OxDataContext,
 * so returned entities are no longer tracked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Xml.Linq;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerReport;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.Site.Tools;
using FiberizerWeb.Utils;
using Fiberizer.Common;
using InventoryProj.Common.PCL.Utils;
using Brasazo.OtdrDataFormat;
using Newtonsoft.Json;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;
using Fiberizer.Common.Fiberscope;
using System.Data.Entity;
using Fiberizer.Dal.Models;
using FiberizerShared.Extensions;
using FiberizerApi.Site.Infrastracture;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.EventsTable;
using FiberizerApi.Shared;

namespace Fiberizer.Dal {

    /// <summary>
    /// Repository for report templates and report generation. Every public method works inside a
    /// short-lived OxDataContext.
    /// </summary>
    public class ReportRepository: IReportRepository
    {
        /// <summary>
        /// Platform services handed to every ReportGenerator this class creates.
        /// </summary>
        private readonly INativeFeatures _native;
        private readonly ICollectionsRepository _collectionsRepository;
        /// <summary>
        /// Used only to read the wavelengths out of OLTS files for OLTS-family reports.
        /// </summary>
        private readonly IFilesRepository _filesRepository;
        /// <summary>
        /// Passed to the link map generator, which is the only report path that does not go through
        /// ReportGenerator.
        /// </summary>
        private readonly IApplicationLogger _applicationLogger;
        
        public ReportRepository(INativeFeatures native, ICollectionsRepository collectionsRepository, IFilesRepository filesRepository, IApplicationLogger applicationLogger)
        {
            _native = native;
            _collectionsRepository = collectionsRepository;
            _filesRepository = filesRepository;
            _applicationLogger = applicationLogger;
        }

        /// <summary>
        /// Lists built-in templates in the given order; a null order string is passed straight
        /// through to the query helper.
        /// </summary>
        public List<DefaultReportTemplate> GetDefaultReports(string orderString = null)
        {
            using (var c = new OxDataContext())
            {
                return c.GetDefaultReportsQuery(orderString).ToList();
            }
        }

        /// <summary>
        /// Lists the templates that belong to the given project. The entities are materialised
        /// before the context is disposed.
        /// </summary>
        public List<ReportTemplate> GetReports(CurrentProject acc, string orderString = null)
        {
            using (var c = new OxDataContext())
            {
                return c.GetReportsQuery(acc, orderString).ToList();
            }
        }

        /// <summary>
        /// Loads one built-in template's metadata; the false flag leaves the template body
        /// unloaded.
        /// </summary>
        public DefaultReportTemplate GetDefaultReport(Guid reportId)
        {
            using (var c = new OxDataContext())
            {
                return c.DoGetDefaultReport(reportId, false);
            }
        }

        public ReportTemplate GetReport(CurrentProject acc, Guid reportId)
        {
            using (var c = new OxDataContext())
            {
                return c.DoGetReport(acc, reportId, false);
            }
        }

        /// <summary>
        /// Deletes user templates as a single unit: either all are removed or none are.
        /// </summary>
        public void RemoveReports(CurrentProject acc, List<Guid> reportIds)
        {
            // All ids are checked before any database work starts, so one built-in id in the list
            // rejects the whole call and nothing is deleted.
            foreach (var id in reportIds)
            {
                if (DefaultReportTemplate.IsDefaultReportId(id))
                {
                    throw new ArgumentException("Default report template is not deletable", "reportId");
                }
            }

            using (var c = new OxDataContext())
            using (var transaction = c.Database.BeginTransaction())
            {
                // Templates are resolved through the project, so the later removal only applies to
                // templates this project can see.
                var reports = c.DoGetSelectedReportTemplates(acc, reportIds, false);
                var interceptors = c.CreateInterceptors(acc);
                c.DoRemoveReports(acc, interceptors, reports);
                // Changes are saved inside the transaction and only become permanent when Commit
                // runs; an exception before that point rolls everything back when the using block
                // disposes the transaction.
                c.SaveChanges();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Same as GetDefaultReport, except that the true flag also loads Body, which report
        /// generation reads as UnzippedData.
        /// </summary>
        public DefaultReportTemplate GetDefaultReportWithBody(Guid reportId)
        {
            using (var c = new OxDataContext())
            {
                return c.DoGetDefaultReport(reportId, true);
            }
        }

        public ReportTemplate GetReportWithBody(CurrentProject acc, Guid reportId)
        {
            using (var c = new OxDataContext())
            {
                return c.DoGetReport(acc, reportId, true);
            }
        }

        /// <summary>
        /// Stores a template upload, and the mode decides what happens on a name clash. Regular
        /// rejects any clash. Replace overwrites a same-named user template in place but refuses to
        /// overwrite a built-in one. Rename picks a name that no built-in or user template already
        /// uses.
        /// </summary>
        public ReportTemplate UploadReport(CurrentProject acc, UploadFileModel uploadFileModel, UploadReportTemplateSettings uploadSettings=null)
        {
            // When no settings are given, the upload falls back to Regular mode, the strictest
            // one.
            if (uploadSettings == null)
            {
                uploadSettings = new UploadReportTemplateSettings()
                {
                    Mode = UploadFileMode.Regular
                };
            }

            // An empty id is allowed, and the insert path handles it; a non-empty id must stay
            // outside the range reserved for built-in templates.
            if (uploadFileModel.Id!=Guid.Empty && DefaultReportTemplate.IsDefaultReportId(uploadFileModel.Id))
            {
                throw new ArgumentException("Ids starting with '11111111-1111-1111-1111-' are reserved for default report templates", "Id");
            }
            // Name lookups run in a separate context before the write context opens, so the clash
            // check and the insert are not in one transaction.
            var info = GetUploadReportTemplateInfo(acc, uploadFileModel);
            if (uploadSettings.Mode == UploadFileMode.Regular && info.IsExist)
            {
                throw new ConflictException("report "+ uploadFileModel.Name+" already exist");
            }
            if (uploadSettings.Mode == UploadFileMode.Replace && info.IsExist && info.ExistIsDefault)
            {
                throw new ConflictException("can't replace default report");
            }
            if (uploadSettings.Mode == UploadFileMode.Rename)
            {
                // The candidate names include built-in names as well as user names. The final
                // false argument is passed to the name generator unchanged.
                uploadFileModel.Name = NewCollectionNameAlgoritm.GenerateNewName(uploadFileModel.Name, info.GetAlreadyUsedNames(), false);
            }

            using (var c = new OxDataContext())
            {
                ReportTemplate dbFile = null;
                var interceptors = c.CreateInterceptors(acc);
                // Replace with an existing user name updates that row by id, keeping the id. Every
                // other case, including Rename when the original name already existed, inserts a
                // new template.
                if (uploadSettings.Mode == UploadFileMode.Replace && info.IsExist)
                {
                    dbFile = c.DoUpdateReport(info.ExistReportTemplateId, uploadFileModel);
                }
                else
                {
                    dbFile = c.DoUploadReport(interceptors, uploadFileModel);
                }
               
                c.SaveChanges();
                return dbFile;
            }
           
        }

        /// <summary>
        /// Holds the result of the name-clash lookup done by GetUploadReportTemplateInfo.
        /// ExistReportTemplateId is set only when the clash is with a user template; for a built-in
        /// clash it stays Guid.Empty.
        /// </summary>
        internal class UploadReportTemplateInfo
        {
            public List<DefaultReportTemplate> DefaultReports { get; set; }
            public List<ReportTemplate> UserReports { get; set; }
            public bool IsExist { get; set; }
            public Guid ExistReportTemplateId { get; set; }
            public bool ExistIsDefault { get; set; }

            /// <summary>
            /// Collects both lists, built-in names first and then user names, for the rename
            /// algorithm. Duplicates are kept as they are.
            /// </summary>
            public List<String> GetAlreadyUsedNames()
            {
                return DefaultReports.Select(x => x.Name).Concat(UserReports.Select(x => x.Name)).ToList();
            }
        }

        /// <summary>
        /// Loads every built-in and project template and compares names case-insensitively with the
        /// invariant culture, so "OTDR" and "otdr" count as the same name.
        /// </summary>
        private static UploadReportTemplateInfo GetUploadReportTemplateInfo(CurrentProject acc, UploadFileModel uploadFileModel)
        {
            var i = new UploadReportTemplateInfo();
            using (var c = new OxDataContext())
            {
                  i.DefaultReports =  c.GetDefaultReportsQuery().ToList();
                 i.UserReports =  c.GetReportsQuery(acc).ToList();
                // Built-in templates are checked first, so a name used by both a built-in and a
                // user template is reported as a built-in clash. SingleOrDefault throws if two
                // names in one list match.
                if (i.DefaultReports.SingleOrDefault(x => x.Name.Equals(uploadFileModel.Name, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    i.IsExist = true;
                    i.ExistIsDefault = true;
                    return i;
                }

                var templateBody = i.UserReports.SingleOrDefault(x => x.Name.Equals(uploadFileModel.Name, StringComparison.InvariantCultureIgnoreCase));
                if (templateBody != null)
                {
                    i.IsExist = true;
                    i.ExistReportTemplateId = templateBody.Id;
                    return i;
                }
                return i;
            }
        }

        /// <summary>
        /// Renames a user template. Only the properties that the patch explicitly includes are
        /// written.
        /// </summary>
        public ReportTemplate PatchReport(CurrentProject acc, Guid reportId, PatchReport patch)
        {
            if (DefaultReportTemplate.IsDefaultReportId(reportId))
            {
                throw new ArgumentException("Default report template is not editable", "reportId");
            }

            using (var c = new OxDataContext())
            {
                // With change detection off, SaveChanges writes only the properties that are
                // marked modified by hand. When IncludeName is false, nothing is updated at all.
                c.Configuration.AutoDetectChangesEnabled = false;
                c.Configuration.ValidateOnSaveEnabled = false;
                var dbFile = c.DoGetReport(acc, reportId, false);
                var dbEntry = c.Entry(dbFile);

                if (patch.IncludeName)
                {
                    dbFile.Name = patch.Name;
                    // This explicit flag is what makes the Name column part of the UPDATE, because
                    // auto-detection is disabled above.
                    dbEntry.Property(p => p.Name).IsModified = true;
                }

                c.SaveChanges();
                return dbFile;
            }
        }

        /// <summary>
        /// Builds the report and saves it as a file within the same context, so the template
        /// entities collected during the build can be attached to the saved file.
        /// </summary>
        public File CreateReport(CurrentProject acc, GenerateReport generateReport)
        {
            using (var dbc = new OxDataContext())
            {
                var reportResult = DoBuildReport(dbc, acc, generateReport);
                var reports = reportResult.Item1;
                var resultData = reportResult.Item2;
                var relatedFiles = reportResult.Item3;

                // The collection id may be null, in which case the file is saved with no parent
                // tag.
                return SaveReport(dbc, acc, reports, resultData, relatedFiles, generateReport.CollectionId, generateReport.Name, generateReport.Media);
            }
        }

        /// <summary>
        /// Builds the report bytes without saving a file; the template list and related files are
        /// discarded.
        /// </summary>
        public byte[] BuildReport(CurrentProject acc, GenerateReport generateReport)
        {
            using (var dbc = new OxDataContext())
            {
                var reportResult = DoBuildReport(dbc, acc, generateReport);
                var resultData = reportResult.Item2;
                return resultData;
            }
        }

        /// <summary>
        /// Returns three things: the template entities that were used, the report bytes, and the
        /// source files the report was built from. Threshold checkers are prepared first, then each
        /// template adds its inputs to one generator, and finally the generator runs once for all
        /// templates.
        /// </summary>
        private Tuple<List<Object>, byte[], List<File>> DoBuildReport(OxDataContext ctx, CurrentProject acc, GenerateReport generateReport) 
        {
            Brasazo.SorExaminer.EventsTable.IOltsThresholdChecker oltsThresholdCheker = null;
            Brasazo.SorExaminer.EventsTable.IOtdrThresholdChecker otdrPassFailThresholdChecker = null;
            IVscoutValidationSettings vScoutValidationSettings = null;

            // Pass/fail checking is set up only when at least one template asks for it. A null
            // ApplyPassFailThresholds counts as not asking.
            var templatesForFilter = generateReport.Templates.Where(x => x.ApplyPassFailThresholds.HasValue && x.ApplyPassFailThresholds.Value).ToList();
            if (templatesForFilter.Count != 0)
            {
                 var userSettings = ctx.GetOrCreateUserSettings(acc.UserId);
                // Settings is the same object as userSettings.Data, so the default and enable
                // changes below apply to that object directly.
                var settings = userSettings.Data;

                // Each lookup here goes through the public getters, which open their own contexts,
                // only to find out the template types.
                var apiReports = templatesForFilter.Select(x => x.ReportId.IsDefaultReportId() ? GetDefaultReport(x.ReportId).ToApiReport() : GetReport(acc, x.ReportId).ToApiReport()).ToList();
                // VScout shares the OTDR settings object, which serves both as the OTDR checker's
                // configuration and as vScoutValidationSettings.
                if (apiReports.Any(x => x.ReportType == ApiReportType.Otdr || x.ReportType == ApiReportType.OtdrVerticalSmart || x.ReportType == ApiReportType.VScout))
                {
                    // When the user chose defaults, the stored OTDR threshold values are
                    // overwritten with defaults before the checker settings are built from them.
                    if (userSettings.Data.PassFailUseDefaults)
                    {
                        settings.SetOtdrDefaults();
                    }
                    settings.EnableOtdrPassFail = true;
                    var otdrCheckerSettings = new OtdrThresholdChekerSettings(settings);
                    vScoutValidationSettings = otdrCheckerSettings;
                    otdrPassFailThresholdChecker = new OtdrThresholdChecker(otdrCheckerSettings);
                }

                if (apiReports.Any(x => x.ReportType == ApiReportType.OltsPassFail || x.ReportType == ApiReportType.OltsTable))
                {
                    settings.EnableOltsPassFail = true;
                    var olsCheckerSettings = new OltsThresholdChekerSettings(settings);
                    oltsThresholdCheker = new OltsThresholdChecker(olsCheckerSettings);
                }
            }          
            byte[] resultData;
            // Checkers that were not set up stay null and are passed to the generator as null.
            var generator = new ReportGenerator(_native, generateReport.Media, generateReport.DistanceUnit, otdrPassFailThresholdChecker, oltsThresholdCheker, vScoutValidationSettings);

            var reports = new List<Object>();
            var relatedFiles = new List<File>();

            foreach (var template in generateReport.Templates)
            {
                // Each template's body is loaded again with its body included; the template entity
                // goes into reports so SaveReport can link it to the output file.
                Byte[] templateBody;
                ApiReportType type;

                var templateId = template.ReportId;

                if (templateId.IsDefaultReportId())
                {
                    var defaultReport = ctx.DoGetDefaultReport(templateId, true);
                    templateBody = defaultReport.Body.UnzippedData;
                    type = (ApiReportType)defaultReport.TemplateType;
                    reports.Add(defaultReport);
                }
                else
                {
                    var report = ctx.DoGetReport(acc, templateId, true);
                    templateBody = report.Body.UnzippedData;
                    type = (ApiReportType)report.TemplateType;
                    reports.Add(report);
                }

                switch (type)
                {
                    case ApiReportType.Olts:
                    case ApiReportType.OltsTable:
                    case ApiReportType.OltsPassFail:

                        // Wavelengths are gathered from the template's selected files and copied
                        // into the report data through the callback passed to AddReportInput.
                        var waveLengths = _filesRepository.GetWavelengthsFromOltsFiles(acc, template.FileIds);
                        List<File> oltsFilesToReport;
                        // Olts and OltsTable build ReportOltsInput values, while OltsPassFail
                        // builds ReportOltsInput2. Both receive the OLTS threshold checker, which
                        // may be null.
                        if (type == ApiReportType.Olts || type == ApiReportType.OltsTable) {
                            Func<string, ApiOpticalTester, ReportOltsInput> createReportOltsInput = (fileName, opticalTester) =>
                            generator.CreateReportOltsInput<ReportOltsInput>(fileName, opticalTester, oltsThresholdCheker);

        
                            var resultTuple = GetOltsReportInputs(ctx, acc, template, createReportOltsInput);
                            generator.AddReportInput(type, templateBody, resultTuple.Item1, template.SettingIndex, template.Settings, rd =>  rd.Wavelengths = waveLengths );
                            oltsFilesToReport = resultTuple.Item2;
                        }
                        else
                        {
                            Func<string, ApiOpticalTester, ReportOltsInput2> createReportOltsInput = (fileName, opticalTester) =>
                          generator.CreateReportOltsInput<ReportOltsInput2>(fileName, opticalTester, oltsThresholdCheker);

                            var resultTuple = GetOltsReportInputs(ctx, acc, template, createReportOltsInput);
                            generator.AddReportInput(type, templateBody, resultTuple.Item1, template.SettingIndex, template.Settings, rd => rd.Wavelengths = waveLengths );
                            oltsFilesToReport = resultTuple.Item2;
                        }

                        // Source files accumulate across templates, so a report with two templates
                        // links the files of both.
                        relatedFiles = relatedFiles.Concat(oltsFilesToReport).ToList();

                        break;

                    case ApiReportType.OltsWp:

                        // OltsWp files are decoded from UTF-8 JSON straight into ReportOltsInput3
                        // without a threshold checker, unlike the other OLTS types.
                        var reportInputs = new List<ReportOltsInput3>();
                        var fileInfo = ctx.GetSelectedOltsFilesQueryWithBody(acc, template.FileIds).ToArray();

                        foreach (var info in fileInfo)
                        {
                           var opticalTester = JsonConvert.DeserializeObject<ApiOpticalTester>(Encoding.UTF8.GetString(info.GetUnzippedData()), JsonSettings.SerializerSettings);
                            var reportinput = new ReportOltsInput3(opticalTester);
                            reportInputs.Add(reportinput);
                        }
                        generator.AddReportInput(type, templateBody, reportInputs, template.SettingIndex, template.Settings);
                        relatedFiles = relatedFiles.Concat(fileInfo).ToList();
                        break;

                    case ApiReportType.TestReport:

                        var sorReportInputResult = GetSorReportInputs(ctx, acc, templateBody, template.FileIds);
                    var sorInputs = sorReportInputResult.Item1;
                        // Each input gets blue and its paired reverse trace gets green, so
                        // ColorBidirSors expects PairedInput to be set on every input.
                        ColorBidirSors(sorInputs);
                    relatedFiles = relatedFiles.Concat(sorReportInputResult.Item2).ToList();

                        // Bidirectional zoom and vertical offsets come from this template and are
                        // applied to its report data through the callback.
                        generator.AddReportInput(ApiReportType.TestReport, templateBody, sorInputs, template.SettingIndex, template.Settings, rd => 
                                {
                                    rd.BidirZoomArea = template.BidirZoomArea;
                                    rd.BidirVerticalOffsets = template.BidirVerticalOffsets;
                                });
                        break;

                    case ApiReportType.Otdr:
                    case ApiReportType.OtdrVerticalSmart:

                        var otdrReportInputResult = GetSorReportInputs(ctx, acc, templateBody, template.FileIds);
                        var otdtReportInputs = otdrReportInputResult.Item1;
                        // The shortest trace is drawn in blue and the others in random pastel
                        // colours.
                        ColorCompareManySors(otdtReportInputs);
                        relatedFiles = relatedFiles.Concat(otdrReportInputResult.Item2).ToList();
                        // Zoom area, marker settings and the request-wide distance unit are copied
                        // into this template's report data.
                        generator.AddReportInput(type, templateBody,  otdtReportInputs, template.SettingIndex, template.Settings, rd => 
                                {
                                    rd.DistanceZoomArea = template.DistanceZoomArea;
                                    rd.MarkersModeAndSettings = template.MarkersModeAndSettings;    
                                    rd.DistanceUnit = generateReport.DistanceUnit;
                                });
                        break;

                    case ApiReportType.Smart4:

                        // Smart4 uses the same SOR loading as OTDR but leaves trace colours unset.
                        var sorReportInputResult2 = GetSorReportInputs(ctx, acc, templateBody, template.FileIds);
                        var sor4ReportInputs = sorReportInputResult2.Item1;
                        relatedFiles = relatedFiles.Concat(sorReportInputResult2.Item2).ToList();

                        generator.AddReportInput(type, templateBody, sor4ReportInputs, template.SettingIndex, template.Settings);
                        break;

                    case ApiReportType.Fiberscope:
                    case ApiReportType.FiberMicro:
                        var fiberscopeReportInputResult = GetFiberscopeReportInputs(ctx, acc, template.FileIds);
                        relatedFiles = relatedFiles.Concat(fiberscopeReportInputResult.Item2).ToList();

                        generator.AddReportInput(type, templateBody, fiberscopeReportInputResult.Item1, template.SettingIndex, template.Settings);
                        break;

                    case ApiReportType.VScout:
                        var vscoutReportInputResult = GetVScoutReportInputs(ctx, acc, template.FileIds);
                        relatedFiles = relatedFiles.Concat(vscoutReportInputResult.Item2).ToList();

                        generator.AddReportInput(ApiReportType.VScout, templateBody, vscoutReportInputResult.Item1, template.SettingIndex, template.Settings);
                        break;

                    // Link map output comes from LinkMapReportGenerator rather than
                    // ReportGenerator. Files are taken from the first template of the request and
                    // sorted so that LinkMapFile entries come first.
                    case ApiReportType.LinkMap:
                        var fileIds = generateReport.Templates[0].FileIds;
                        var fileInfo2 = ctx.Files.Include(x => x.FileBody).Where(x => x.AccountId == acc.AccountId && fileIds.Contains(x.Id)).OrderBy(x => x is LinkMapFile?0:1 ).ToArray();
                        
                        var linkMapFilesMetadata = fileInfo2.Select(x => new LinkMapReportGenerator.FileMetadata(){ FileNameWithoutExtension = x.Name, FileBody =  x.GetUnzippedData() } ).ToArray();

                        var linkMapGenerator = new LinkMapReportGenerator(_applicationLogger, generateReport.DistanceUnit);
                        var fileData = linkMapGenerator.Init().Generate(linkMapFilesMetadata);
                        // Only the first of the sorted files is linked to the saved report.
                        relatedFiles = new List<File>() { fileInfo2[0] };
                        
                        
                        // Returning here skips the shared generator run and the locale switch
                        // below, and also skips any templates that come after this one.
                        return new Tuple<List<object>, byte[], List<File>>(reports, fileData, relatedFiles);             

                    default:
                        // An unrecognised template type aborts the whole build before anything is
                        // saved.
                        throw new ArgumentException("unknown report type");
                }
            }

            // Runs once after every template has added its inputs, so all templates share one
            // generator pass.
            resultData =  ChangeThreadLocaleAndCreateReport(generator, generateReport.Locale);
            return new Tuple<List<Object>, byte[], List<File>>(reports, resultData, relatedFiles);
        }

        /// <summary>
        /// Colours traces for comparison. The SOR with the shortest span distance is drawn blue and
        /// each other SOR gets the next pastel colour. For spans 1200, 800 and 1500, the 800 trace
        /// is blue and the other two are pastel in the order 1200, then 1500.
        /// </summary>
        private static void ColorCompareManySors(List<ReportInput> reportInputs)
        {
            var colorGenerator = new RandomPastelColorGenerator();
            int i = 0;
            // Each input's raw SOR data is parsed again here only to read its span distance for
            // sorting.
            var inputsSortedByDistance = reportInputs.OrderBy(x => SorPersist.Load(x.Data).Span.GetDistance());
            foreach (var input in inputsSortedByDistance)
            {
                input.TraceColor = i++ == 0
                                       ? Colors.Blue
                                       : colorGenerator.GetNext();
            }
        }

        private static void ColorBidirSors(List<ReportInput> reportInputs)
        {
            for (int i = 0; i < reportInputs.Count; i++)
            {
                reportInputs[i].TraceColor = Colors.Blue;
                reportInputs[i].PairedInput.TraceColor = Colors.Green;
            }
        }
        /// <summary>
        /// Runs the generator with both CurrentCulture and CurrentUICulture set to the requested
        /// locale, so that number, date and text formatting follow it.
        /// </summary>
        private byte[] ChangeThreadLocaleAndCreateReport(ReportGenerator generator, string locale)
        {
            // Saved before the try block, so the finally block always has a value to restore.
            var origCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // An unknown locale name throws here, before either culture is changed.
                CultureInfo cultureInfo = new CultureInfo(locale);
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = cultureInfo;
                return generator.Run();
            }
            finally
            {
                // Both cultures are reset to the saved CurrentCulture value even if Run throws.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = origCulture;
            }
        }

        /// <summary>
        /// Turns each selected VScout file into a ReportVScoutInput by unzipping its body and
        /// parsing it as a link map. The files are also returned so they can be linked to the
        /// output.
        /// </summary>
        private Tuple<List<ReportVScoutInput>, List<File>> GetVScoutReportInputs(OxDataContext ctx, CurrentProject acc, List<Guid> fileIds)
        {
            var fileInfo = ctx.GetSelectedVScoutFilesQueryWithBody(acc, fileIds).ToArray();
            var reportInputs = new List<ReportVScoutInput>();
            foreach (var info in fileInfo)
            {
                var linkMap = info.GetUnzippedData().ToApiLinkMap();
                var vscoutReportInput = new ReportVScoutInput(info.Name, linkMap);

                reportInputs.Add(vscoutReportInput);
            }
            return new Tuple<List<ReportVScoutInput>, List<File>>(reportInputs, fileInfo.OfType<File>().ToList());
        }

        /// <summary>
        /// Loads the SOR files for a template in the caller's order. For templates that use pairs,
        /// it also attaches each file's bidirectional partner as PairedInput.
        /// </summary>
        private static Tuple<List<ReportInput>, List<File> > GetSorReportInputs(OxDataContext ctx, CurrentProject acc, byte[] reportData, List<Guid> fileIds)
        {
            // The requested ids are expanded through file relations, so files the caller did not
            // list can be included.
            var sorFileGuidsToReport = ctx.GetSorFilesExtendedByRelations(acc.AccountId, fileIds);

            // Ordering happens in memory after ToArray, because IndexOf cannot run in the
            // database. Files that were added through relations have index -1 and sort before the
            // listed ones: for ids [A, B] plus a related C, the order is C, A, B.
            var sorFilesToReport = ctx.Files
                    .OfType<SorFile>()
                    .Include(x => x.FileBody)
                    .Where(x => x.AccountId == acc.AccountId && sorFileGuidsToReport.Contains(x.Id))
                    .ToArray()
                    .OrderBy(x => fileIds.IndexOf(x.Id))
                    .ToArray();


            Dictionary<Guid, SorFile> bidirSorFilesDictionary = null;

            // Whether pairs are needed is read from the template body itself, not from the report
            // type.
            var isBidirReport =ReportGenerator.IsTemplateUsePairs(reportData);
            if (isBidirReport)
            {
                 // Two lookups cover both directions of a bidirectionality relation, mapping left
                 // to right and right to left, so a file finds its partner whichever side it is
                 // stored on.
                 var bidirDictionary1 = ctx.Relations
                                            .Include(x => x.RightFile.FileBody)
                                            .Where(x => x.Type == (int) RelationType.Bidirectionality)
                                            .Where(x => sorFileGuidsToReport.Contains(x.LeftFileId))
                                            .ToDictionary(x => x.LeftFileId, x => (SorFile) x.RightFile);

                var bidirDictionary2 = ctx.Relations
                                           .Include(x => x.LeftFile.FileBody)
                                           .Where(x => x.Type == (int) RelationType.Bidirectionality)
                                           .Where(x => sorFileGuidsToReport.Contains(x.RightFileId))
                                           .ToDictionary(x => x.RightFileId, x => (SorFile) x.LeftFile);

                // The merge throws if the same file id appears as a key in both directions. Each
                // ToDictionary above also throws if a file has two relations on the same side.
                bidirSorFilesDictionary = new[] {bidirDictionary1, bidirDictionary2}.SelectMany(dict => dict).ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            var reportInputs = new List<ReportInput>();

            foreach (var file in sorFilesToReport)
            {
                var input = CreateReportInput(file);
                if (isBidirReport)
                {
                    // In a pair-based report, every SOR must have a partner; a single unpaired
                    // file fails the whole build with a conflict.
                    if (!bidirSorFilesDictionary.ContainsKey(file.Id))
                    {
                        throw new ConflictException("the report requires files with bidir links");
                    }
                    var bidirFile = bidirSorFilesDictionary[file.Id];
                    input.PairedInput = CreateReportInput(bidirFile);
                }
                reportInputs.Add(input);
            }

            return new Tuple<List<ReportInput>, List<File>>(reportInputs, sorFilesToReport.OfType<File>().ToList());
        }

        /// <summary>
        /// Copies the name, the unzipped SOR data and the optional filter flag into a ReportInput.
        /// </summary>
        private static ReportInput CreateReportInput(SorFile sorFile)
        {
            var result = new ReportInput()
                {
                    FileName = sorFile.Name,
                    Data = sorFile.GetUnzippedData(),
                    EnableFilter = GetFilterFromUiParams(sorFile.UiParameters)
                };
            // GPS is attached only when both coordinates are present; a file with only a latitude
            // gets no location.
            if (sorFile.GpsLatitude.HasValue && sorFile.GpsLongitude.HasValue)
            {
                result.Gps = new ApiGpsLocation()
                {
                    Latitude = sorFile.GpsLatitude.Value,
                    Longitude = sorFile.GpsLongitude.Value
                };
            }
            return result;
        }

        /// <summary>
        /// Reads the enable-filter flag from the file's UI parameters XML. A missing or empty
        /// string, or a missing element, gives null so the generator can use its own default.
        /// </summary>
        private static bool? GetFilterFromUiParams(String uiParameters)
        {
            if(String.IsNullOrEmpty(uiParameters))
                   return null;

              // Only a direct child of the root element is checked, and malformed XML throws from
              // Parse.
              var filterEnabledElement = XElement.Parse(uiParameters).Element("enable-filter");
                if(filterEnabledElement == null)
                    return null;
            // The XElement-to-bool conversion accepts XML boolean text such as "true" or "1" and
            // throws FormatException for anything else.
            return (bool)filterEnabledElement;
        }

        /// <summary>
        /// Unzips each selected fiberscope file once and hands both the parsed info and the raw
        /// blob to ReportFiberscopeInput.
        /// </summary>
        private static Tuple<List<ReportFiberscopeInput>, List<File>> GetFiberscopeReportInputs(OxDataContext ctx, CurrentProject acc, List<Guid> fileIds)
        {
            
            var fileInfo = ctx.GetSelectedFiberscopeFilesQueryWithBody(acc, fileIds).ToArray();
            var reportInputs = new List<ReportFiberscopeInput>();
            foreach (var info in fileInfo)
            {
                var fiberscopeBlob = info.GetUnzippedData();
                var fiberscopeData = FscopeInfoReader.Get(fiberscopeBlob);
                var fiberscopeReportInput = new ReportFiberscopeInput(info.Name, fiberscopeData, fiberscopeBlob);

                reportInputs.Add(fiberscopeReportInput);
            }
            return new Tuple<List<ReportFiberscopeInput>, List<File>>(reportInputs, fileInfo.OfType<File>().ToList());
            
        }

        /// <summary>
        /// Shared OLTS loader. Each file body is unzipped, decoded as UTF-8 JSON into
        /// ApiOpticalTester, and passed with the file name to the caller's factory, which decides
        /// the concrete input type.
        /// </summary>
        private static Tuple<List<TReportOltsInput>, List<File>> GetOltsReportInputs<TReportOltsInput>(OxDataContext ctx, CurrentProject acc, GenerateReportTemplate template, Func<string, ApiOpticalTester, TReportOltsInput>  createTReportOltsInput)
        {
            
            var fileInfo = ctx.GetSelectedOltsFilesQueryWithBody(acc, template.FileIds).ToArray();
            var reportInputs = new List<TReportOltsInput>();
            foreach (var info in fileInfo)
            {
                var opticalTester = JsonConvert.DeserializeObject<ApiOpticalTester>(Encoding.UTF8.GetString(info.GetUnzippedData()), JsonSettings.SerializerSettings);
                var reportOltsInput = createTReportOltsInput(info.Name, opticalTester);
                reportInputs.Add(reportOltsInput);
            }
            return new Tuple<List<TReportOltsInput>, List<File>>(reportInputs, fileInfo.OfType<File>().ToList());
        }

        /// <summary>
        /// Wraps the report bytes in an Excel or PDF file entity, links it to its source files and
        /// templates, places it in the collection, and saves it.
        /// </summary>
        private File SaveReport(OxDataContext ctx, CurrentProject acc, List<Object> reports, byte[] resultData, List<File> relatedFiles, Guid? collectionId, String name, ReportMedia reportMedia)
        {

            // When a collection id is given, it is first looked up through the project; the
            // returned collection is not used.
            if (collectionId != null)
            {
                ctx.DoGetCollection(acc, collectionId.Value);
            }

            var interceptors = ctx.CreateInterceptors(acc);
            File dbFile = null;
            // Any media other than Excel or Pdf throws here, after the report has already been
            // generated.
            switch (reportMedia)
            {
                case ReportMedia.Excel:
                    var xlsFile = new ExcelFile()
                    {
                        FileBody = new FileBody(),
                        Name = name,
                    };
                    xlsFile.SetUnzippedData(resultData);
                    // Excel files are linked to their source files without a relation type, while
                    // PDF files below pass RelationType.Report.
                    interceptors.OnAddExcelFile(xlsFile, relatedFiles);

                    dbFile = xlsFile;
                    break;
                case ReportMedia.Pdf:
                    var pdfFile = new PdfFile()
                    {
                        FileBody = new FileBody(),
                        Name = name,
                    };
                    pdfFile.SetUnzippedData(resultData);
                    interceptors.OnAddPdfFile(pdfFile, relatedFiles, RelationType.Report);
                    dbFile = pdfFile;
                    break;
                default:
                    throw new ArgumentException();
            }

            // The mixed reports list is split by entity type so that user and built-in templates
            // go to their separate navigation collections.
            var reportTemplates = reports.OfType<ReportTemplate>().ToList();
            var deafultReportTemplates = reports.OfType<DefaultReportTemplate>().ToList();
            dbFile.Reports = reportTemplates;
            dbFile.DefaultReports = deafultReportTemplates;
            ctx.Files.Add(dbFile);
            // A null collection id leaves the file without a parent tag.
            dbFile.ParentTagId = collectionId;
            ctx.SaveChanges();
            return dbFile;
        }
        
        /// <summary>
        /// Replaces a user template's stored body with bytes that are already zipped; they are
        /// stored unchanged, without recompression or validation.
        /// </summary>
        public void UpdateReportBody(CurrentProject acc, Guid reportId, byte[] zippedBody)
        {
            if (DefaultReportTemplate.IsDefaultReportId(reportId))
            {
                throw new ArgumentException("Default report template is not editable", "reportId");
            }
            using (var ctx = new OxDataContext())
            {
                // The body is loaded with the template so that assigning Data changes a tracked
                // entity, which SaveChanges then writes.
                var dbReport = ctx.DoGetReport(acc, reportId, true);
                dbReport.Body.Data = zippedBody;
                ctx.SaveChanges();
            }
        }
    }
}
