/*
 * Dialog that lets the user toggle each of eight file types. The constructor builds one Item per
 * type, seeded from the given FileTypeFilter's indexer. The checkboxes then change only these
 * Items, and Result builds a fresh FileTypeFilter from their current Values. The OK button is
 * enabled from the start.
 */
using Caliburn.Micro;
using FiberizerApi.DAL.Models.FileType;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.Filter
{
    public class SelectFileTypeDialogViewModel : ScreenDialogViewModel
    {
        public SelectFileTypeDialogViewModel(FileTypeFilter filter)
        {
            // Nothing here ever disables OK, and the selection is not validated.
            CanOk = true;

            Sor = Build(filter, FileType.Sor);
            Pdf = Build(filter, FileType.Pdf);
            Excel = Build(filter, FileType.Excel);
            Fiberscope = Build(filter, FileType.Fiberscope);
            OpticalTester = Build(filter, FileType.OpticalTester);
            LinkMap = Build(filter, FileType.LinkMap);
            Compare = Build(filter, FileType.SorCompare);
            // Compare is backed by SorCompare and Bidir by BidirOrLinear; Result uses the same
            // pairing.
            Bidir = Build(filter, FileType.BidirOrLinear);
        }

        public Item Sor { get; set; }
        public Item Fiberscope { get; set; }
        public Item OpticalTester { get; set; }
        public Item LinkMap { get; set; }
        public Item Pdf { get; set; }
        public Item Excel { get; set; }
        public Item Compare { get; set; }
        public Item Bidir { get; set; }

        /// <summary>
        /// Copies the flag, so toggling Item.Value never changes the filter passed in; only Result
        /// carries the choice out.
        /// </summary>
        private Item Build(FileTypeFilter filter, FileType type)
        {
            return new Item
            {
                Type = type,
                Value = filter[type]
            };
        }

        /// <summary>
        /// Returns a new instance on every read, built from the Values as they stand at that
        /// moment.
        /// </summary>
        public FileTypeFilter Result
        {
            get
            {
                return new FileTypeFilter
                {
                    [FileType.Sor] = Sor.Value,
                    [FileType.Pdf] = Pdf.Value,
                    [FileType.Excel] = Excel.Value,
                    [FileType.Fiberscope] = Fiberscope.Value,
                    [FileType.OpticalTester] = OpticalTester.Value,
                    [FileType.LinkMap] = LinkMap.Value,
                    [FileType.SorCompare] = Compare.Value,
                    [FileType.BidirOrLinear] = Bidir.Value,
                };
            }
        }

        /// <summary>
        /// One checkbox row: Type fixes the label, and Value raises a change notification only when
        /// it actually changes.
        /// </summary>
        public class Item : PropertyChangedBase
        {
            public FileType Type { get; set; }

            /// <summary>
            /// Derived from Type and not notified when Type changes; Build sets Type once, before
            /// any binding.
            /// </summary>
            public string Name
            {
                get
                {
                    return Type.ToTypeString();
                }
            }

            private bool _value;
            public bool Value
            {
                get { return _value; }
                set
                {
                    if (value.Equals(_value))
                        return;

                    _value = value;
                    NotifyOfPropertyChange(() => Value);
                }
            }
        }
    }
}
