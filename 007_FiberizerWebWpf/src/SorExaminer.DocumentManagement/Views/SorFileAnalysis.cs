/*
 * Exposes a trace's analysis thresholds and its passive optical network settings as localized rows
 * for a property grid, wrapping the SorFileViewModel passed to the constructor. The three
 * threshold properties read from Data.Data and write straight back to it. The PON rows are
 * read-only text derived from Data.Data. A change event from Data.Data for any property other than
 * DataPoints marks the view model dirty and re-reads every row.
 */
using System.ComponentModel;
using Caliburn.Micro;
using C1.WPF.Extended;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.ViewModels.Files;
using Languages;
using Brasazo.SharedCommons;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;


namespace Brasazo.SorExaminer.DocumentManagement
{
    public class SorFileAnalysis : PropertyChangedBase
	{
        /// <summary>
        /// Forwards to the base notification switch. Browsable(false) keeps this plumbing flag from
        /// showing up as a grid row.
        /// </summary>
        [Browsable(false)]
        public bool IsNotifying
        {
            get
            {
                return base.IsNotifying;
            }
            set
            {
                base.IsNotifying = value;
            }
        }
        /// <summary>
        /// Hidden from the grid. Every row below reads Data.Data through this, so it must be
        /// non-null with a non-null Data before any getter runs.
        /// </summary>
        [Browsable(false)]
        public SorFileViewModel Data { get; set; }
        public const string AnalysisThesholdsCategoryName = "IDS_Analysis_thresholds";
        public const string PonCategoryName = "IDS_Pon";

        /// <summary>
        /// The handler skips DataPoints so trace sample updates are not counted as edits. Any other
        /// change sets IsDirty and calls Refresh, which raises a change notification for all
        /// properties so the grid re-reads every row.
        /// </summary>
        public SorFileAnalysis(SorFileViewModel data) {
            Data = data;
            Data.Data.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "DataPoints")
                {
                    Data.IsDirty = true;
                    this.Refresh();
                }
            };
        }


        /// <summary>
        /// Each threshold setter converts the grid's double to Db before storing it on Data.Data,
        /// and each getter hands the stored value back as a double.
        /// </summary>
        [LocalizedDisplay(Name = "IDS_AnalysisThresholdSpliceLoss", Order = 1, ResourceType = typeof(Strings)), Category(AnalysisThesholdsCategoryName)]
		public double EventLossThreshold { get { return Data.Data.EventLossThreshold; } set { Data.Data.EventLossThreshold = (Db)value;} }
        [LocalizedDisplay(Name = "IDS_AnalysisThresholdReflectance", Order = 2, ResourceType = typeof(Strings)), Category(AnalysisThesholdsCategoryName)]
        public double ReflectanceThreshold { get { return Data.Data.ReflectanceThreshold; } set { Data.Data.ReflectanceThreshold = (Db)value; } }
        [LocalizedDisplay(Name = "IDS_AnalysisThresholdFiberEnd", Order = 3, ResourceType = typeof(Strings)), Category(AnalysisThesholdsCategoryName)]
        public double EndOfFiberThreshold { get { return Data.Data.EndOfFiberThreshold; } set { Data.Data.EndOfFiberThreshold = (Db)value; } }

        [LocalizedDisplay(Name = "IDS_Prop_Pon_type", Order = 4, ResourceType = typeof(Strings)), Category(PonCategoryName)]
		public string PonType { get {
                // Turns the enum name into a short label: NotAPon gives "No", AutoPonToOnt gives
                // "To ONT". Any other name is shown unchanged.
                var s = Data.Data.PonType.ToString();
                switch (s) {
                    case "NotAPon": return "No"; 
                    case "ManualPon": return "Manual"; 
                    case "AutoPon": return "Auto"; 
                    case "AutoPonToOnt": return "To ONT"; 
                }
                return s;
            } 
        }
        [LocalizedDisplay(Name = "FirstSplitterRatio", Order = 5, ResourceType = typeof(Strings)), Category(PonCategoryName)]
        public string FirstSplitterRatio { get { return Data.Data.FirstSplitterRatio >= 2 ? Data.Data.FirstSplitterRatio.ToString() : ""; } }
        [LocalizedDisplay(Name = "SecondSplitterRatio", Order = 6, ResourceType = typeof(Strings)), Category(PonCategoryName)]
        public string SecondSplitterRatio { get { return Data.Data.SecondSplitterRatio >= 2 ? Data.Data.SecondSplitterRatio.ToString() : ""; } }
    }
}
