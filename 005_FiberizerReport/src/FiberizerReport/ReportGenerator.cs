/*
 * Builds spreadsheet reports from Excel templates with FlexCel and returns one merged workbook as
 * PDF, HTML or Excel bytes. Callers queue jobs with AddReportInput, and Run then handles each job
 * in turn. For each one it opens the template and reads its config and settings. It detects the
 * report kind from named ranges and marker cells, binds data tables and user functions for that
 * kind, runs FlexCel, and rewrites the page footer from a named cell. View objects are Castle
 * DynamicProxy class proxies that share one property-getter interceptor, whose distance-unit
 * handling is reset from each template before its data is bound. Static helpers classify a
 * template without running it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AbstractUi.Wpf.Fiberscope;
using BruTile;
using Castle.DynamicProxy;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerReport.Interception;
using FiberizerReport.Utils;
using FiberizerReport.VScout;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Infrastructure;
using FlexCel.Core;
using FlexCel.Render;
using FlexCel.Report;
using FlexCel.XlsAdapter;
using Brasazo.PortableGeometry;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerReport
{
    public class ReportGenerator
    {
        /// <summary>
        /// Jobs in the order AddReportInput queued them; Run consumes them in this order, so it
        /// also fixes the sheet order of the merged output.
        /// </summary>
        private readonly List<ReportData> _reportInputs = new List<ReportData>();
        private readonly INativeFeatures _nativeFeatures;
        private readonly ReportMedia _media;
        private readonly IOtdrThresholdChecker _otdrThresholdChecker;
        private readonly IOltsThresholdChecker _oltsThresholdChecker;
        private readonly IVscoutValidationSettings _vscoutValidationSettings;
        private readonly ProxyGenerator _proxyGenerator;
        /// <summary>
        /// Shared by every proxy this generator creates, so changing its IgnoreDistanceUnits in
        /// ReadSomeConfigSheetSettings affects all views built afterwards for the current template.
        /// </summary>
        private readonly PropertyGetterInterceptor _propertyGetterInterceptor;

        /// <summary>
        /// One queued report: the template bytes, the inputs to bind and the setting selection. The
        /// properties after the constructor are set through the setup callback of AddReportInput.
        /// Run replaces Template with the workbook returned by RemoveDynamicSettingSheet.
        /// </summary>
        public class ReportData
        {
            public ApiReportType Type { get; set; }
            public byte[] Template { get; set; }
            public List<IReportInput> Inputs { get; set; }
            public int? SettingIndex { get; set; }
            public Dictionary<string, object> Settings { get; set; }

            public Rect? DistanceZoomArea { get; set; }
            public string MarkersModeAndSettings { get; set; }
            public int DistanceUnit { get; set; }
            public Rect? BidirZoomArea { get; set; }
            public double[] BidirVerticalOffsets { get; set; }
            public List<string> Wavelengths { get; set; }

            public ReportData(ApiReportType type, byte[] template, List<IReportInput> inputs, int? settingIndex, Dictionary<string, object> settings)
            {
                Type = type;
                Template = template;
                Inputs = inputs;
                SettingIndex = settingIndex;
                Settings = settings;
            }
        }

        /// <summary>
        /// Result of GetReportInfo. Unsupported carries IsOldReportFormat, which is true when any
        /// sheet name starts with "##".
        /// </summary>
        public class ReportInfo
        {
            public ReportInfo(ApiReportType reportType, bool unsupported = false)
            {
                ReportType = reportType;
                Unsupported = unsupported;
            }

            public ApiReportType ReportType { get; set; }
            public bool Unsupported { get; set; }
        }

        /// <summary>
        /// The distanceUnit integer is cast straight to UnitOfDistance for the interceptor, so it
        /// must be a value that enum defines. The ProxyGenerator is built once and reused for every
        /// Create* call.
        /// </summary>
        public ReportGenerator(INativeFeatures nativeFeatures, ReportMedia media, int distanceUnit, IOtdrThresholdChecker otdrThresholdChecker, IOltsThresholdChecker oltsThresholdChecker, IVscoutValidationSettings vscoutValidationSettings)
        {
            _nativeFeatures = nativeFeatures;
            _media = media;
            _otdrThresholdChecker = otdrThresholdChecker;
            _oltsThresholdChecker = oltsThresholdChecker;
            _vscoutValidationSettings = vscoutValidationSettings;
            _proxyGenerator = new ProxyGenerator(new PersistentProxyBuilder());
            _propertyGetterInterceptor = new PropertyGetterInterceptor((UnitOfDistance)distanceUnit);
        }

        /// <summary>
        /// Opens the template bytes as a workbook and reports whether any sheet holds one of the
        /// paired-event markers checked by the private overload.
        /// </summary>
        public static bool IsTemplateUsePairs(byte[] template)
        {
            var file = new XlsFile();
            using (var mem = new MemoryStream(template))
            {
                file.Open(mem);
                return IsTemplateUsePairs(file);
            }
        }

        /// <summary>
        /// CreateClassProxy subclasses SorDataReportView at runtime and calls the constructor whose
        /// parameters match args in order, with this generator passed first. Calls to the proxy's
        /// virtual members then go through the shared interceptor. Changing a constructor signature
        /// requires changing this array too.
        /// </summary>
        internal SorDataReportView CreateSorDataReportView(ReportInput reportInput, IImageGetter imageGetter, bool hideSpanLegend = false, string selectedEventName = null, IOtdrThresholdChecker thresholdChecker = null)
        {
            var args = new object[] { this, reportInput, imageGetter, hideSpanLegend, selectedEventName, thresholdChecker };
            return (SorDataReportView)_proxyGenerator.CreateClassProxy(typeof(SorDataReportView), args, _propertyGetterInterceptor);
        }
        /// <summary>
        /// Same proxy pattern as the other factories: args must match an EventReportView
        /// constructor positionally.
        /// </summary>
        internal EventReportView CreateEventReportView(MyEvent myEvent, SorData owner, IOtdrThresholdChecker thresholdChecker, bool isNextMergedEvent)
        {
            var args = new object[] { myEvent, owner, thresholdChecker, isNextMergedEvent };
            return (EventReportView)_proxyGenerator.CreateClassProxy(typeof(EventReportView), args, _propertyGetterInterceptor);
        }
        internal AxisRespectingDistanceUnit CreateAxisRespectingDistanceUnit(double min, double max, double step)
        {
            var args = new object[] { min, max, step };
            return (AxisRespectingDistanceUnit)_proxyGenerator.CreateClassProxy(typeof(AxisRespectingDistanceUnit), args, _propertyGetterInterceptor);
        }
        internal PassFailThresholdReportView CreatePassFailThresholdReportView(IOtdrThresholdCheckerSettings checkerSettings, int waveLength)
        {
            var args = new object[] { checkerSettings, waveLength };
            return (PassFailThresholdReportView)_proxyGenerator.CreateClassProxy(typeof(PassFailThresholdReportView), args, _propertyGetterInterceptor);
        }
        /// <summary>
        /// Generic so callers can pick which OLTS input class is proxied; TReportOltsInput needs a
        /// constructor taking (string, ApiOpticalTester, IOltsThresholdChecker) in that order.
        /// </summary>
        public TReportOltsInput CreateReportOltsInput<TReportOltsInput>(string fileName, ApiOpticalTester opticalTester, IOltsThresholdChecker thresholdChecker = null)
        {
            var args = new object[] {fileName, opticalTester, thresholdChecker};
            return (TReportOltsInput) _proxyGenerator.CreateClassProxy(typeof (TReportOltsInput), args, _propertyGetterInterceptor);
        }

        /// <summary>
        /// Classifies a template without running it, giving both its detected report type and
        /// whether it uses the old "##" sheet format.
        /// </summary>
        public static ReportInfo GetReportInfo(byte[] template)
        {
            var file = new XlsFile();
            using (var mem = new MemoryStream(template))
            {
                file.Open(mem);

                return new ReportInfo(GetTemplateType(file), IsOldReportFormat(file));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. A template that has the paired
        /// markers and also a "Traces" range is classed TracesGroupedByKeyEvents, not Otdr.
        /// Matching is on whole delimited tokens, so "_TesterFiles2_" does not satisfy the
        /// "TesterFiles" check. Unrecognised templates give Undefined, which AddData rejects.
        /// </summary>
        private static ApiReportType GetTemplateType(XlsFile file)
        {
            if (IsTemplateUsePairs(file)) return ApiReportType.TracesGroupedByKeyEvents;
            if (FindNameRange(file, "TracesGroupedByTraceId")) return ApiReportType.P2PBidirSplice;
            if (FindNameRange(file, "TraceBatches")) return ApiReportType.P2POneWaySplice;
            if (FindNameRange(file, "Traces")) return ApiReportType.Otdr;
            if (FindCellByName(file, "<#NumberOfStrands>", "FiberscopeSummary")) return ApiReportType.FiberscopeSummary;
            if (FindNameRange(file, "Fiberscopes")) return ApiReportType.Fiberscope;
            if (FindNameRange(file, "SweepTables")) return ApiReportType.OpticalTester2Wizards;
            if (FindNameRange(file, "TesterFiles")) return ApiReportType.OpticalTester;
            if (FindNameRange(file, "TesterFiles2")) return ApiReportType.OpticalTester2;
            if (FindNameRange(file, "OltsFiles")) return ApiReportType.Olts;
            if (FindNameRange(file, "VScout")) return ApiReportType.VScoutReport;
            if (FindNameRange(file, "PlatformOTDR")) return ApiReportType.PlatformOtdr;
            return ApiReportType.Undefined;
        }

        private static bool IsTemplateUsePairs(XlsFile file)
        {
            // Any one of the three strings found in a cell on any sheet is enough.
            return FindCellByName(file, ".Paired", "#PairedKeyEvents", "#PairedSpanKeyEvents");
        }

        /// <summary>
        /// Walks sheets 1..SheetCount and searches each for every name, returning on the first hit.
        /// It sets ActiveSheet as it goes, so the workbook is left on whichever sheet was searched
        /// last.
        /// </summary>
        private static bool FindCellByName(XlsFile file, params string[] names)
        {
            var sheetCount = file.SheetCount;
            for (int i = 1; i <= sheetCount; i++)
            {
                file.ActiveSheet = i;
                foreach (var name in names)
                {
                    var find = file.Find(name, (TXlsCellRange)null, (TCellAddress)null, false, true, true, false);
                    if (find != null)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A named range counts when its name contains the text wrapped as "_text_" or "|text|",
        /// ignoring case. For example, "__Traces__" and "x|traces|y" both match "Traces", but
        /// "TracesSummary" alone does not.
        /// </summary>
        private static bool FindNameRange(XlsFile file, string text)
        {
            var rangeCount = file.NamedRangeCount;
            for (int i = 1; i <= rangeCount; i++)
            {
                var namedRange = file.GetNamedRange(i);
                int indexComma = namedRange.Name.IndexOf("_" + text + "_", StringComparison.OrdinalIgnoreCase);
                int indexMass = namedRange.Name.IndexOf("|" + text + "|", StringComparison.OrdinalIgnoreCase);
                if (indexComma != -1 || indexMass != -1)
                    return true;
            }
            return false;
        }
        private static bool IsOldReportFormat(XlsFile file)
        {
            int sheetCount = file.SheetCount;
            for (int i = 1; i <= sheetCount; i++)
            {
                if (file.GetSheetName(i).StartsWith("##"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds each report in full, including its footer, before merging. With no queued jobs,
        /// MergeResults fails on First, which throws for an empty list.
        /// </summary>
        public byte[] Run()
        {
            var reportResults = new List<byte[]>();

            foreach (var reportData in _reportInputs)
            {
                var report = new FlexCelReport();
                using (var mem = new MemoryStream(reportData.Template))
                {
                    var excelFile = new XlsFile();
                    excelFile.Open(mem);
                    // Must run before AddData, because the views created there read distance units
                    // through the interceptor this call configures.
                    ReadSomeConfigSheetSettings(excelFile);

                    var reportSettings = ReportSettingEx.GetReportSettings(excelFile, reportData.SettingIndex, reportData.Settings);
                    var templateType = GetTemplateType(excelFile);
                    // Plain settings become template variables before data binding; keys starting
                    // with "#" are kept out and read by AddData instead.
                    SetSettingVariables(report, reportSettings);
                    // From here on the template bytes have the dynamic setting sheet removed, and
                    // this stripped workbook is what FlexCel runs.
                    reportData.Template = ReportSettingEx.RemoveDynamicSettingSheet(excelFile);

                    // Only the OLTS and OpticalTester branch of AddData sets this. For other
                    // types, GetFooterSource looks for "____", which gives a null source and an
                    // empty footer unless the template defines that name.
                    string footerNamedRange = "";
                    AddData(reportData.Inputs, templateType, reportSettings, report, reportData, ref footerNamedRange);
                    // The footer is applied to the generated workbook rather than the template,
                    // because the footer text comes from a cell that FlexCel has already filled.
                    var result = GenerateExcelReport(reportData.Template, report);

                    using (var memResult = new MemoryStream(result))
                    {
                        var resultXsl = new XlsFile();
                        resultXsl.Open(memResult);
                        var footerSource = GetFooterSource(resultXsl, footerNamedRange);
                        var footer = ParseFooterSource(footerSource);
                        resultXsl.PageFooter = footer;

                        using (var memories = new MemoryStream())
                        {
                            resultXsl.Save(memories);
                            result = memories.ToArray();
                        }
                    }

                    reportResults.Add(result);
                }
            }

            return MergeResults(reportResults);
        }

        private void ReadSomeConfigSheetSettings(XlsFile templateXlsFile)
        {
            var versionLocaleAndDistanceUnits = ReportSettingEx.ReadVersionLocaleAndDistanceUnits(templateXlsFile);
            string templateDistanceUnits = versionLocaleAndDistanceUnits[2];
            // Index 2 of the returned array is the template's distance-unit entry. Only the exact
            // string "0" turns IgnoreDistanceUnits on; any other value turns it off, so each
            // template resets the shared flag.
            _propertyGetterInterceptor.IgnoreDistanceUnits = (templateDistanceUnits == "0");
        }

        /// <summary>
        /// Turns the filled footer cell text into an Excel footer string. It cuts out the
        /// FooterSettings XML block between BeginTag and EndTag, deserialises it for the separator
        /// and row width, and splits the remaining text on the separator. It then packs the items
        /// greedily into rows shorter than MaxSymbolsInRow. A null source gives an empty footer.
        /// </summary>
        private string ParseFooterSource(string footerSource)
        {
            if (footerSource == null)
                return "";
            var footerSettingsStart = footerSource.IndexOf(FooterSettings.BeginTag);
            var footerSettingsXmlSource = footerSource.Substring(footerSettingsStart, footerSource.IndexOf(FooterSettings.EndTag) + FooterSettings.EndTag.Length - footerSettingsStart);
            footerSource = footerSource.Replace(footerSettingsXmlSource, "");

            var stringReader = new StringReader(footerSettingsXmlSource);
            var xmlSerializer = new XmlSerializer(typeof(FooterSettings));
            var footerSettings = (FooterSettings)xmlSerializer.Deserialize(stringReader);

            var footerItems = footerSource.Split(new[] { footerSettings.Separator }, StringSplitOptions.None);
            var validFooterItems = new List<string>();
            var curStr = "";
            for (int i = 0; i < footerItems.Length; i++)
            {
                // A literal backslash followed by n in the cell text becomes a real line break.
                footerItems[i] = footerItems[i].Replace("\\n", "\n");
                // The separator is put back after every item except the last, so it stays visible
                // in the packed rows and counts toward the row length.
                if (i < footerItems.Length - 1)
                    footerItems[i] += footerSettings.Separator;
                // Worked example: separator ", " and MaxSymbolsInRow 10, with items "abc", "defg"
                // and "hi", become "abc, " (5), "defg, " (6) and "hi" (2). 0+5<10 keeps "abc, ".
                // 5+6=11 is not below 10, so that row closes and "defg, " starts a new one.
                // 6+2=8<10 gives "defg, hi", which the last item closes.
                if (curStr.Length + footerItems[i].Length < footerSettings.MaxSymbolsInRow)
                    curStr += footerItems[i];
                else
                {
                    validFooterItems.Add(curStr);
                    curStr = footerItems[i];
                }
                if (i == footerItems.Length - 1)
                    validFooterItems.Add(curStr);
            }

            // "&L" is Excel's header/footer code for the left section; each packed row is followed
            // by a newline.
            var newFooterSource = "&L";
            foreach (var validFooterItem in validFooterItems)
                newFooterSource += validFooterItem + "\n";

            return newFooterSource;
        }

        private string GetFooterSource(XlsFile resultXsl, string namedRanmge)
        {
            var index = resultXsl.FindNamedRange("__" + namedRanmge + "__", 1);
            if (index == -1)
                return null;

            var namedRange = resultXsl.GetNamedRange(index);
            if (namedRange.CellRef == "@0:@0")
                return null;

            var cellRange = new TXlsCellRange(namedRange.CellRef);
            // ToString is taken on the cell value as it is, so a numeric or date cell yields its
            // .NET string form rather than its displayed format.
            return resultXsl.GetCellValue(cellRange.Top, cellRange.Left).ToString();
        }

        /// <summary>
        /// Uses the first result workbook as the base and appends every sheet of the later results
        /// after its last sheet. Each appended sheet is renamed with the name returned by the
        /// eliminator, which by then has recorded every earlier sheet name.
        /// </summary>
        private byte[] MergeResults(List<byte[]> results)
        {
            using (var mem = new MemoryStream(results.First()))
            {
                var resultXsl = new XlsFile();
                resultXsl.Open(mem);

                var rememberNames = new DuplicateNameEliminator();

                // The base workbook's own sheet names are registered first, so later copies are
                // checked against them.
                for (int i = 1; i <= resultXsl.SheetCount; i++)
                {
                    resultXsl.ActiveSheet = i;
                    rememberNames.Using(resultXsl.SheetName);
                }

                for (int i = 1; i < results.Count; i++)
                {
                    using (var otherMem = new MemoryStream(results[i]))
                    {
                        var otherXsl = new XlsFile();
                        otherXsl.Open(otherMem);
                        for (int s = 1; s <= otherXsl.SheetCount; s++)
                        {
                            // Copies one sheet at a time so each one can be renamed right after it
                            // lands at the end.
                            resultXsl.InsertAndCopySheets(s, resultXsl.SheetCount + 1, 1, otherXsl);
                            resultXsl.ActiveSheet = resultXsl.SheetCount;
                            string currentSheetName = otherXsl.GetSheetName(s);
                            currentSheetName = rememberNames.GetAndRemember(currentSheetName);
                            resultXsl.SheetName = currentSheetName;
                        }
                    }
                }

                using (var memories = new MemoryStream())
                {
                    // Makes the first visible sheet active before saving, so the saved workbook
                    // does not open on a hidden sheet.
                    for (int i = 1; i <= resultXsl.SheetCount; i++)
                    {
                        if (resultXsl.GetSheetVisible(i) == TXlsSheetVisible.Visible)
                        {
                            resultXsl.ActiveSheet = i;
                            break;
                        }
                    }

                    resultXsl.Save(memories);

                    return ConvertToMedia(memories);
                }
            }
        }

        /// <summary>
        /// Binds the inputs to the FlexCel report under the table and variable names the detected
        /// template type expects. The inputs are cast to the concrete input class for that type, so
        /// a job whose inputs do not match its template type fails with InvalidCastException. It
        /// also registers the user functions the template's formulas call.
        /// </summary>
        private void AddData(List<IReportInput> reportInput, ApiReportType templateType, Dictionary<string, object> reportSettings, FlexCelReport report, ReportData reportData, ref string footerNamedRange)
        {
            switch (templateType)
            {
                case ApiReportType.TracesGroupedByKeyEvents:
                {
                    var castedInputs = reportInput.Cast<ReportInput>().ToList();
                    var imageGetter = new ImageGetter(_nativeFeatures, reportData.BidirZoomArea, reportData.BidirVerticalOffsets);
                    var selectedEventName = GetSelectedEventName(reportSettings);

                    // Here the span legend is never hidden, and the summaries below are always
                    // built in two-way form.
                    var results = castedInputs.Select(x => CreateSorDataReportView(x, imageGetter, false, selectedEventName, _otdrThresholdChecker)).ToList();
                    var sorSummary = new SorReportSummary(results);

                    report.AddTable("Traces", results);
                    report.AddTable("TracesSummary", new [] { sorSummary });
                    report.AddTable("HorizontalEventsSummary", SorReportSummary.GetHorizontalEventsSummary(results, true));
                    report.AddTable("VerticalEventsSummary", SorReportSummary.GetVerticalEventsSummary(results, true));

                    report.AddTable("FirstTrace", results.Take(1));
                    // OrderByDescending is a stable sort, so among traces tied for the most key
                    // events the earliest input is chosen.
                    report.AddTable("MaxEventTrace", results.OrderByDescending<SorDataReportView, int>(x => x.KeyEvents.Count).Take(1));
                    report.AddTable("Common", new[]
                    {
                        new SorReportCommon(imageGetter, results)
                    });
                    return;
                }
                case ApiReportType.Otdr:
                case ApiReportType.P2PBidirSplice:
                {
                    var castedInputs = reportInput.Cast<ReportInput>().ToList();
                    // One-way or two-way is decided from the first input alone, so it assumes all
                    // inputs are paired alike. An empty input list makes First throw.
                    var isTwoWay = castedInputs.First().PairedInput != null;
                    var imageGetter = new ImageGetter(_nativeFeatures, reportData.DistanceZoomArea, reportData.MarkersModeAndSettings, reportData.DistanceUnit);
                    var selectedEventName = GetSelectedEventName(reportSettings);
                    // The marker mode is the integer before the first ';' of
                    // MarkersModeAndSettings, parsed culture-invariantly. An empty or null value
                    // means mode 1. For example, "2;..." gives mode 2, and any mode other than 1
                    // hides the span legend.
                    var mode = string.IsNullOrEmpty(reportData.MarkersModeAndSettings) ? 1 : int.Parse(reportData.MarkersModeAndSettings.Split(';')[0], CultureInfo.InvariantCulture);
                    var results = castedInputs.Select(x =>
                                                          {
                                                              var result = CreateSorDataReportView(x, imageGetter, mode != 1, selectedEventName, _otdrThresholdChecker);
                                                              // These are set after construction, so the view
                                                              // constructors do not see the zoom area or unit.
                                                              result.DistanceZoomArea = reportData.DistanceZoomArea;
                                                              result.DistanceUnit = reportData.DistanceUnit;
                                                              return result;
                                                          }).ToList();
                    if (templateType == ApiReportType.Otdr)
                    {
                        var sorSummary = new SorReportSummary(results);

                        report.AddTable("Traces", results);
                        report.AddTable("TracesSummary", new[] {sorSummary});
                        report.AddTable("HorizontalEventsSummary", SorReportSummary.GetHorizontalEventsSummary(results, isTwoWay));
                        report.AddTable("VerticalEventsSummary", SorReportSummary.GetVerticalEventsSummary(results, isTwoWay));

                        report.AddTable("FirstTrace", results.Take(1));
                        report.AddTable("MaxEventTrace", results.OrderByDescending<SorDataReportView, int>(x => x.KeyEvents.Count).Take(1));
                        report.AddTable("Common", new[] {new SorReportCommon(imageGetter, results)});
                    }
                    else if (templateType == ApiReportType.P2PBidirSplice)
                    {
                        // Traces with a null, empty or whitespace-only Trace id share the
                        // empty-string group, which OrderBy puts before every non-empty id.
                        var traceIdGroups = results.GroupBy(x => string.IsNullOrEmpty(x.Trace) || string.IsNullOrWhiteSpace(x.Trace) ? string.Empty : x.Trace)
                                                   .Select(g => new SorTraceIdGroup { TraceId = g.Key, Traces = g.ToArray() })
                                                   .OrderBy(g => g.TraceId)
                                                   .ToArray();

                        report.AddTable("MaxEventTrace", results.OrderByDescending<SorDataReportView, int>(x => x.KeyEvents.Count).Take(1));
                        report.AddTable("TracesGroupedByTraceId", traceIdGroups);

                        // The bidirectional splice template's formulas depend on these functions;
                        // they are registered only for this type.
                        report.SetUserFunction("Find", new FindImp());
                        report.SetUserFunction("PROPVAL", new GetPropertyValueImp());
                    }
                    break;
                }
                case ApiReportType.P2POneWaySplice:
                    // Views here get no image getter, selected event or threshold checker. The
                    // helper's event-count step runs before batching, and its result feeds
                    // DivideIntoBatches directly.
                    var traceBatchHelper = new P2POneWaySplice.TraceBatchHelper(reportInput.Cast<ReportInput>().Select(x => CreateSorDataReportView(x, null, false, null, null)).ToArray());
                    var traceBatches = traceBatchHelper.MakeSureEachTraceHasSameEventCount().DivideIntoBatches();
                    
                    report.AddTable("TraceBatches", traceBatches);
                    break;
                case ApiReportType.OpticalTester:
                case ApiReportType.Olts:
                {
                    // Sorted by FiberId, then FileName, so the first file used for the
                    // single-value "OltsFile"/"TesterFile" variable is the lowest fiber id.
                    var testerFiles = reportInput.Cast<ReportOltsInput>().OrderBy(ri => ri.FiberId).ThenBy(ri => ri.FileName).ToList();
                    var thresholds = new Dictionary<string, double>();
                    double oltsOrlThreshold = 0;

                    if (_oltsThresholdChecker != null)
                    {
                        foreach (var oltsThreshold in _oltsThresholdChecker.CheckerSettings.GetOltsThresholds())
                        {
                            // Only wavelengths listed in reportData.Wavelengths get a footer
                            // threshold. With a checker present, Wavelengths must be set, for
                            // example through the setup callback of AddReportInput. Only the
                            // enabled lower bound of each loss threshold is used.
                            if (!reportData.Wavelengths.Contains(oltsThreshold.Key))
                                continue;
                            var oltsIlThreshold = oltsThreshold.Value.LossThreshold.Min;
                            if (oltsIlThreshold.IsEnabled)
                                thresholds[oltsThreshold.Key] = oltsIlThreshold.Value;
                        }

                        // Without a checker, the footer ORL threshold stays 0 and no loss
                        // thresholds are listed.
                        oltsOrlThreshold = _oltsThresholdChecker.CheckerSettings.GetOltsORLThreshold();
                    }

                    // Only the Olts template recomputes IsFail from the report settings;
                    // OpticalTester files keep the IsFail they arrived with.
                    if (templateType == ApiReportType.Olts)
                        OltsBrasatorRecalculateIsFail(testerFiles, reportSettings);

                    // Settings named "Threshold_<key>", with any casing of the prefix, become a
                    // map from the trimmed key to a double. For example, "THRESHOLD_ 1310" becomes
                    // "1310". Two keys that become equal after trimming make ToDictionary throw.
                    var thresholdSettings = reportSettings
                        .Where(kv => kv.Key.StartsWith("Threshold_", StringComparison.InvariantCultureIgnoreCase))
                        .ToDictionary(kv => kv.Key.Remove(0, "Threshold_".Length).Trim(), kv => Convert.ToDouble(kv.Value));
                    foreach (var reportOltsInput in testerFiles)
                    {
                        reportOltsInput.UpdateAggregatedStatus(thresholdSettings);
                    }

                    // Ties this branch to Run's footer step: the table bound under this name fills
                    // the cell that GetFooterSource later reads from "__OltsThresholds__".
                    footerNamedRange = "OltsThresholds";
                    // Indexing [0] requires at least one tester file.
                    report.SetValue(templateType == ApiReportType.Olts ? "OltsFile" : "TesterFile", testerFiles[0]);
                    report.AddTable(templateType == ApiReportType.Olts ? "OltsFiles" : "TesterFiles", testerFiles);
                    report.AddTable(footerNamedRange, new OltsFooter(thresholds, oltsOrlThreshold).OltsThresholds);
                    report.SetUserFunction("IDX", new ArrayIndexImp());
                    report.SetUserFunction("PROPVAL", new GetPropertyValueImp());
                    report.SetUserFunction("LASTDIGITS", new LastDigitsImp());
                }
                    break;
                case ApiReportType.OpticalTester2:
                {
                    var testerFiles = reportInput.Cast<ReportOltsInput2>().OrderBy(ri => ri.FiberId).ThenBy(ri => ri.FileName).ToList();
                    foreach (var reportOltsInput2 in testerFiles)
                    {
                        // A file is FAIL only if some row has IsPass exactly false; a file with no
                        // tables or no rows is PASS, because All is true over an empty sequence.
                        reportOltsInput2.AggregatedStatus = reportOltsInput2.Tables.All(t => t.Rows.All(r => r.IsPass != false))
                                                                ? "PASS" : "FAIL";
                    }

                    report.AddTable("TesterFiles2", testerFiles);
                    report.SetUserFunction("IDX", new ArrayIndexImp());
                    report.SetUserFunction("PROPVAL", new GetPropertyValueImp());
                    report.SetUserFunction("LASTDIGITS", new LastDigitsImp());
                    report.SetUserFunction("ISNULL", new IsNullImp());
                    report.SetUserFunction("APPENDSTRWHEN", new AppendStrWhenImp());
                    report.SetUserFunction("INVERT", new InvertImp());
                }
                    break;
                case ApiReportType.OpticalTester2Wizards:
                {
                    // The inputs keep their given order. The template was detected through the
                    // "SweepTables" range, but the data is bound under "TesterFiles".
                    var testerFiles = reportInput.Cast<ReportOltsInput3>().ToList();

                    report.AddTable("TesterFiles", testerFiles);
                    report.SetUserFunction("IDX", new ArrayIndexImp());
                    report.SetUserFunction("PROPVAL", new GetPropertyValueImp());
                    report.SetUserFunction("ISNULL", new IsNullImp());
                }
                    break;
                case ApiReportType.Fiberscope:
                {
                    // Ordered by Index so the template lists the fiber images in index order
                    // regardless of input order.
                    var castedInputs = reportInput.Cast<ReportFiberscopeInput>().OrderBy(r => r.Index).ToArray();

                    report.AddTable("Fiberscopes", castedInputs);
                    report.SetUserFunction("IDX", new ArrayIndexImp());
                    break;
                }
                case ApiReportType.FiberscopeSummary:
                {
                    var castedInputs = reportInput.Cast<ReportFiberscopeInput>().OrderBy(r => r.Index).ToArray();
                    var mpoViewDrawer = new MpoViewDrawer();

                    // Each input's AnalyzedImage is replaced in place before binding, so both the
                    // Fiberscopes table and the tile image below use the trimmed images.
                    foreach (var castedInput in castedInputs)
                        castedInput.AnalyzedImage = mpoViewDrawer.CutSomePixelsOnTheRight(castedInput.AnalyzedImage);

                    report.AddTable("Fiberscopes", castedInputs);

                    // Maps a result to "PASS" or "FAIL" ignoring case; every other value shows as
                    // "-".
                    Func<string, string> convertToStatus = result =>
                        {
                            if (result.Equals("Pass", StringComparison.InvariantCultureIgnoreCase))
                                return "PASS";
                            else if (result.Equals("Fail", StringComparison.InvariantCultureIgnoreCase))
                                return "FAIL";
                            return "-";
                        };
                    var summaryData = castedInputs.Select(x => new {x.DefectSummary, x}).Select(a => new {a.DefectSummary.ADefects, a.DefectSummary.AScratches, a.DefectSummary.BDefects, a.DefectSummary.BScratches, a.DefectSummary.CDefects, a.DefectSummary.CScratches, a.DefectSummary.DDefects, a.DefectSummary.DScratches, a.x.Index, Status = convertToStatus(a.x.Result)}).ToArray();
                    report.AddTable("FiberscopeSummary", summaryData);

                    // Only entries with a real PASS or FAIL status take part in the aggregate. For
                    // example, statuses PASS, "-" and FAIL give two entries, not all PASS, so the
                    // result is FAIL. With none, the aggregate is "-".
                    var grossOkSummaryData = summaryData.Where(x => x.Status.Equals("Pass", StringComparison.InvariantCultureIgnoreCase) ||
                                                                    x.Status.Equals("Fail", StringComparison.InvariantCultureIgnoreCase)).ToArray();
                    report.SetValue("AggregatedStatus", grossOkSummaryData.Length == 0 ? "-" : (grossOkSummaryData.All(x => x.Status.Equals("Pass", StringComparison.InvariantCultureIgnoreCase)) ? "PASS" : "FAIL"));
                    report.SetValue("DateTime", DateTime.Now);

                    // The array length is the last input's Index, which after sorting is the
                    // highest. Index is 1-based, so indexes 1 and 3 give length 3, and slot 1
                    // stays null for the missing port. Index values must be at least 1, and an
                    // empty input list makes the last-element lookup throw.
                    var mpoPortStatuses = new bool?[castedInputs[castedInputs.Length - 1].Index];
                    foreach (var castedInput in castedInputs)
                    {
                        // true for Pass, false for Fail and null for anything else, matching
                        // convertToStatus.
                        mpoPortStatuses[castedInput.Index - 1] = castedInput.Result.Equals("Pass", StringComparison.InvariantCultureIgnoreCase) ? (bool?)true
                                                                 : (castedInput.Result.Equals("Fail", StringComparison.InvariantCultureIgnoreCase) ? (bool?)false : null);
                    }

                    var analyzedImages = castedInputs.Select(x => x.AnalyzedImage).ToArray();

                    report.SetValue("MpoPortsImage", mpoViewDrawer.DrawMpoPortsImage(mpoPortStatuses));
                    report.SetValue("MpoTilesImage", mpoViewDrawer.DrawMpoTilesImage(analyzedImages));

                    report.SetUserFunction("IDX", new ArrayIndexImp());
                    break;
                }
                case ApiReportType.VScoutReport:
                {
                    var castedInput = reportInput.Cast<ReportVScoutInput>().ToList();
                    // The image composer takes its layout from the report settings and its
                    // distance unit from the shared interceptor, so each input's image is composed
                    // before the table is bound.
                    var template = ReadTemplatesUtils.GetParamsFromReportSettings(reportSettings);
                    var imageComposer = new ImageComposer(template, _propertyGetterInterceptor.DistanceUnit, _vscoutValidationSettings);

                    foreach (var input in castedInput)
                        input.ComposeImage(imageComposer);

                    report.AddTable("VScout", castedInput);

                    break;
                }
                default:
                    // Types with no branch here, including Undefined from GetTemplateType, abort
                    // the whole Run.
                    throw new ArgumentException("unknown report type");
            }
        }

        /// <summary>
        /// Resets IsFail and sets it again from the report settings. A file fails on the first row
        /// where either direction's insertion loss is above "IL_&lt;wavelength&gt;" or either
        /// direction's return loss is below "ORL". Missing settings count as 0. The settings are
        /// unboxed with (double), so they must hold boxed doubles; a boxed int would throw
        /// InvalidCastException.
        /// </summary>
        private static void OltsBrasatorRecalculateIsFail(List<ReportOltsInput> testerFiles, Dictionary<string, object> reportSettings)
        {
            foreach (var testerFile in testerFiles)
            {
                testerFile.IsFail = false;

                foreach (var table in testerFile.Tables)
                {
                    foreach (var row in table.Rows)
                    {
                        object threshold;
                        var thresholdIl = reportSettings.TryGetValue($"IL_{row.Wavelength}", out threshold) ? (double)threshold : 0;
                        // Example: with IL_1550 at 0.5, a 1550 row with AB 0.3 and BA 0.6 fails on
                        // BA. The ORL check for that row is then skipped.
                        if (row.AbInsertionLoss > thresholdIl || row.BaInsertionLoss > thresholdIl)
                        {
                            testerFile.IsFail = true;
                            break;
                        }
                        var thresholdOrl = reportSettings.TryGetValue($"ORL", out threshold) ? (double)threshold : 0;
                        if (row.AbOpticalReturnLoss < thresholdOrl || row.BaOpticalReturnLoss < thresholdOrl)
                        {
                            testerFile.IsFail = true;
                            break;
                        }
                    }

                    // Stops scanning the file's remaining tables once a failing row broke out of
                    // the inner loop.
                    if (testerFile.IsFail == true)
                        break;
                }
            }
        }

        private byte[] GenerateExcelReport(byte[] template, FlexCelReport report)
        {
            using (var templateMem = new MemoryStream(template))
            using (var resultMem = new MemoryStream())
            {
                // FlexCel reads the template stream, fills it from the tables and values bound in
                // AddData and SetSettingVariables, and writes the finished workbook to resultMem.
                report.Run(templateMem, resultMem);
                return resultMem.ToArray();
            }
        }

        private string GetSelectedEventName(Dictionary<string, object> reportSettings)
        {
            if (reportSettings == null)
                return null;

            // Keys beginning with "#" are withheld from template variables by SetSettingVariables;
            // this one is read here to pick the selected event for the views.
            if (reportSettings.ContainsKey("#SelectedEventComment"))
                return reportSettings["#SelectedEventComment"].ToString();

            return null;
        }

        private void SetSettingVariables(FlexCelReport report, Dictionary<string, object> reportSettings)
        {
            foreach (var reportSetting in reportSettings.Where(x => !x.Key.StartsWith("#")))
                report.SetValue(reportSetting.Key, reportSetting.Value);
            // Date is the UTC DateTime value; Date2 is local time as text.
            report.SetValue("Date", DateTime.UtcNow);
            // In .NET custom formats '/' is the current culture's date separator, so Date2 follows
            // the thread culture's separator rather than always using a slash.
            report.SetValue("Date2", DateTime.Now.ToString("dd/MM/yyyy"));
        }

        /// <summary>
        /// Converts the merged workbook stream into the configured output format.
        /// </summary>
        private byte[] ConvertToMedia(MemoryStream excelStream)
        {
            switch (_media)
            {
                case ReportMedia.Pdf:
                {
                    var xlsFile = new XlsFile();
                    // The stream was just written by Save and sits at its end, so it is rewound
                    // before being reopened.
                    excelStream.Position = 0;
                    xlsFile.Open(excelStream);

                    var exportPdf = new FlexCelPdfExport();
                    exportPdf.Workbook = xlsFile;

                    using (var ms = new MemoryStream())
                    {
                        exportPdf.BeginExport(ms);
                        // Exports only visible sheets into one PDF.
                        exportPdf.ExportAllVisibleSheets(false, "Bookmarks");
                        exportPdf.EndExport();

                        return ms.ToArray();
                    }
                }
                case ReportMedia.Html:
                {
                    var xlsFile = new XlsFile();
                    excelStream.Position = 0;
                    xlsFile.Open(excelStream);
                    // Images are embedded in the HTML, and the viewport meta tag below is added to
                    // the page head, so the result is one self-contained HTML text encoded as
                    // UTF-8.
                    var export = new FlexCelHtmlExport(xlsFile, true);
                    export.SavedImagesFormat = THtmlImageFormat.NonIE;
                    export.EmbedImages = true;

                    using (TextWriter tw = new StringWriter())
                    {
                        export.ExtraInfo.Meta = new []{ "<meta name=\"viewport\" content=\"width=device-width\" />"};
                        export.ExportAllVisibleSheetsAsOneHtmlFile(tw, null, null, null, null);

                        return Encoding.UTF8.GetBytes(tw.ToString());
                    }
                }
                case ReportMedia.Excel:
                    // ToArray returns the whole buffer whatever the stream position, so no rewind
                    // is needed here.
                    return excelStream.ToArray();
                default:
                    throw new ArgumentException("ReportMedia");
            }
        }

        public void AddReportInput<TReportInput>(ApiReportType apiReportType, byte[] reportTemplate, List<TReportInput> inputs, int? settingIndex, Dictionary<string, object> settings, Action<ReportData> setup = null)
            where TReportInput : IReportInput
        {
            // The typed list is copied into a new List<IReportInput>, so later changes to the
            // caller's list do not reach the queued job.
            var reportData = new ReportData(apiReportType, reportTemplate, inputs.Cast<IReportInput>().ToList(), settingIndex, settings);
            // The callback runs before the job is queued, letting the caller fill the optional
            // properties such as zoom areas, marker settings and wavelengths.
            setup?.Invoke(reportData);
            
            _reportInputs.Add(reportData);
        }
    }
}
