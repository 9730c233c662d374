/*
 * Exposes a bidirectional file's settings to a property grid, with categories, localized names,
 * order and number formats. Each property reads and writes straight through Data.Meta or its
 * RedefinedFirst and RedefinedSecond parts, converting doubles to and from Len where needed. The
 * constructor sets IsDirty on Data whenever any of those three objects raises PropertyChanged.
 * When Data.Meta is replaced, the observer hooks the new Meta the same way and calls Refresh so
 * the grid rereads every value.
 */
using System.ComponentModel;
using Caliburn.Micro;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;
using C1.WPF.Extended;
using FiberizerWeb.Infrastructure;
using Languages;
using FiberizerWeb.ViewModels.Files;

namespace Brasazo.SorExaminer.DocumentManagement
{
    public class BidirProperties : PropertyChangedBase
    {
        /// <summary>
        /// Redeclared with new only so Browsable(false) can hide the inherited flag from the grid;
        /// both accessors forward to the base property.
        /// </summary>
        [Browsable(false)]
        public new bool IsNotifying
        {
            get { return base.IsNotifying; }
            set { base.IsNotifying = value; }
        }

        /// <summary>
        /// Every other property dereferences this, so it must be non-null before the grid reads
        /// them.
        /// </summary>
        [Browsable(false)]
        public BidirFileViewModel Data { get; set; }

        [Category(nameof(Strings.IDS_1_File_info))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_File_Name), Order = 1, ResourceType = typeof(Strings))]
        public string FileName { get { return Data.Name; } }

        [Category(nameof(Strings.IDS_2_General_parameters))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_Events_Matching_Threshold), Order = 1, ResourceType = typeof(Strings))]
        [DisplayFormat(DataFormatString = "F2")]
        public double EventsMatchingThreshold
        {
            // The getter unwraps the Len value and the setter casts the double back into Len.
            get { return Data.Meta.EventsMatchingThreshold.Value; }
            set { Data.Meta.EventsMatchingThreshold = (Len)value; }
        }

        [Category(nameof(Strings.IDS_2_General_parameters))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_Only_matched_events), Order = 2, ResourceType = typeof(Strings))]
        public bool UseVirtualEvents
        {
            // Backs Meta.IncludeOnlyMatchedEvents, whatever the property name suggests.
            get { return Data.Meta.IncludeOnlyMatchedEvents; }
            set { Data.Meta.IncludeOnlyMatchedEvents = value; }
        }

        [Category(nameof(Strings.IDS_3_AB_Trace))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_Refractive_Index), Order = 1, ResourceType = typeof(Strings))]
        [DisplayFormat(DataFormatString = "F4")]
        public double FirstRefractionIndex
        {
            // The AB trace category edits RedefinedFirst, and the BA trace category further down
            // edits RedefinedSecond.
            get { return Data.Meta.RedefinedFirst.RefractionIndex; }
            set { Data.Meta.RedefinedFirst.RefractionIndex = value; }
        }

        [Category(nameof(Strings.IDS_3_AB_Trace))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_User_Offset), Order = 2, ResourceType = typeof(Strings))]
        [DisplayFormat(DataFormatString = "F5")]
        public double FirstUserOffset
        {
            get { return Data.Meta.RedefinedFirst.UserOffsetDistance.Value; }
            set { Data.Meta.RedefinedFirst.UserOffsetDistance = (Len)value; }
        }

        [Category(nameof(Strings.IDS_4_BA_Trace))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_Refractive_Index), Order = 1, ResourceType = typeof(Strings))]
        [DisplayFormat(DataFormatString = "F4")]
        public double SecondRefractionIndex
        {
            get { return Data.Meta.RedefinedSecond.RefractionIndex; }
            set { Data.Meta.RedefinedSecond.RefractionIndex = value; }
        }

        [Category(nameof(Strings.IDS_4_BA_Trace))]
        [LocalizedDisplay(Name = nameof(Strings.IDS_Prop_User_Offset), Order = 2, ResourceType = typeof(Strings))]
        [DisplayFormat(DataFormatString = "F5")]
        public double SecondUserOffset
        {
            get { return Data.Meta.RedefinedSecond.UserOffsetDistance.Value; }
            set { Data.Meta.RedefinedSecond.UserOffsetDistance = (Len)value; }
        }

        public BidirProperties(BidirFileViewModel data)
        {
            Data = data;
            // This handler runs when Data.Meta is swapped for another object, so the new Meta gets
            // dirty tracking and the grid is refreshed.
            _observedMeta = CompositionObserver.TrackProp(Data)
                .RegisterHandler(t => t.Meta, t =>
                {
                    SubscribeToChanges(t.Meta);
                    Refresh();
                });
            // The Meta present at construction has to be hooked here, because the handler above
            // only covers later replacements.
            SubscribeToChanges(Data.Meta);
        }

        private void SubscribeToChanges(BidirData meta)
        {
            // Any property change on Meta or either redefined part marks the file dirty; the
            // property name is not checked.
            meta.PropertyChanged += (s, e) => Data.IsDirty = true;
            meta.RedefinedFirst.PropertyChanged += (s, e) => Data.IsDirty = true;
            meta.RedefinedSecond.PropertyChanged += (s, e) => Data.IsDirty = true;
        }

        /// <summary>
        /// Keeps a reference to the observer built in the constructor; nothing else in the class
        /// reads it.
        /// </summary>
        private CompositionObserver<BidirFileViewModel> _observedMeta;
    }
}
