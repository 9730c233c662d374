/*
 * Shows an optical loss test result as a flat list of rows that can be edited, and converts it
 * back to the API model. InitFlexData turns each API table into one group of rows, and
 * ToApiOpticalTester rebuilds one table per group id. Delete, Undo and Redo pass the same arrays
 * of deleted rows between two stacks. EditResult and ReadViewChangedResult can replace FlexItems
 * as the data that gets exported. Replacing FlexItems or toggling edit mode clears these results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerWeb.AbstractUi.Document;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.EventsTable;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public class OpticalTesterViewModel : OpticalTesterViewModelBase
    {
        /// <summary>
        /// Taken from the source document and written back unchanged by ToApiOpticalTester; nothing
        /// here edits it.
        /// </summary>
        private readonly double? _lengthKm;

        private ObservableCollection<FlexItem> _flexItems;
        /// <summary>
        /// ObservableCollection does not override Equals, so only assigning a different collection
        /// instance gets past the guard.
        /// </summary>
        public ObservableCollection<FlexItem> FlexItems
        {
            get { return _flexItems; }
            set
            {
                if (Equals(value, _flexItems))
                    return;
                _flexItems = value;
                // Any new collection discards both alternative results, so callers must read them
                // before assigning.
                ReadViewChangedResult = EditResult = null; // no more relevance
                NotifyOfPropertyChange(() => FlexItems);
            }
        }

        /// <summary>
        /// Each entry is the batch of items removed by one Delete; Undo and Redo move that same
        /// array between the two stacks.
        /// </summary>
        private readonly Stack<FlexItem[]> _undoStack = new Stack<FlexItem[]>();
        public bool CanUndo => _undoStack.Count > 0;
        /// <summary>
        /// Stack.Pop throws on an empty stack, so callers must check CanUndo first. Restored items
        /// are added at the end of FlexItems, not at their former positions.
        /// </summary>
        public void Undo()
        {
            var item = _undoStack.Pop();

            foreach (var abstractUserInterface in item)
            {
                FlexItems.Add(abstractUserInterface);
            }

            _redoStack.Push(item);

            NotifyOfPropertyChange(() => CanUndo);
            NotifyOfPropertyChange(() => CanRedo);
        }

        private readonly Stack<FlexItem[]> _redoStack = new Stack<FlexItem[]>();
        public bool CanRedo => _redoStack.Count > 0;
        /// <summary>
        /// Removes the batch again and, like Undo, needs CanRedo to be true.
        /// </summary>
        public void Redo()
        {
            var item = _redoStack.Pop();

            foreach (var abstractUserInterface in item)
            {
                FlexItems.Remove(abstractUserInterface);
            }

            _undoStack.Push(item);

            NotifyOfPropertyChange(() => CanUndo);
            NotifyOfPropertyChange(() => CanRedo);
        }

        /// <summary>
        /// Objects that are not FlexItem are ignored. An empty result records nothing, and the
        /// batch is pushed before removal so that Undo can restore it.
        /// </summary>
        public void Delete(object[] selectedItems)
        {
            var itemsToDelete = selectedItems.OfType<FlexItem>().ToArray();

            if (itemsToDelete.Length != 0)
                PushIntoUndoStack(itemsToDelete);


            foreach (var flexItem in itemsToDelete)
            {
                FlexItems.Remove(flexItem);
            }
        }

        /// <summary>
        /// When not null it replaces FlexItems as the source for OnIsEditingChange and
        /// ToApiOpticalTester.
        /// </summary>
        public List<FlexItem> EditResult { get; set; }

        /// <summary>
        /// Takes priority over EditResult in ToApiOpticalTester. It is cleared by each FlexItems
        /// assignment, each edit-mode toggle and CleanupReadViewChanges.
        /// </summary>
        public List<FlexItem> ReadViewChangedResult { get; set; }
        public bool ReadViewChanged => ReadViewChangedResult != null;

        /// <summary>
        /// Only an explicit false fails, so null counts as a pass and an empty list gives true; the
        /// nullable result is never null here.
        /// </summary>
        public bool? IsPass => FlexItems.All(x => x.IsPass != false);
        public bool? BidirLossPass => FlexItems.All(x => x.BidirLossPass != false);

        /// <summary>
        /// Rows are loaded before Props. IsDirty is reset last, so loading the document leaves it
        /// clean.
        /// </summary>
        public OpticalTesterViewModel(IFileEditor fileEditor, ApiOpticalTester opticalTester)
            : base(fileEditor)
        {
            _lengthKm = opticalTester.LengthKm;
            EnableSaveAs = true;
            InitFlexData(opticalTester);
            InitFlexProps(opticalTester);

            IsDirty = false;
        }

        /// <summary>
        /// Either change of edit mode drops the undo/redo history and the read-view changes. On
        /// leaving edit mode, rows are grouped by Group.Id in order of first appearance and
        /// renumbered from 1. For example, ids 3,3,1,5 become 1,1,2,3. The groups are built into a
        /// list before any id changes, so renumbering cannot disturb the grouping.
        /// </summary>
        protected override void OnIsEditingChange()
        {
            base.OnIsEditingChange();

            _undoStack.Clear();
            _redoStack.Clear();

            ReadViewChangedResult = null;

            if (!IsEditing)
            {
                var sortedGroups = (EditResult ?? FlexItems.ToList()).GroupBy(x => x.Group.Id).ToList();

                for (int i = 0; i < sortedGroups.Count; ++i)
                {
                    foreach (var flexItem in sortedGroups[i])
                    {
                        flexItem.Group.Id = i + 1;
                    }

                }

                // Assigning here also clears EditResult, which was already used above.
                FlexItems = new ObservableCollection<FlexItem>(sortedGroups.SelectMany(x => x));
            }

            NotifyAll();
        }

        private void InitFlexData(ApiOpticalTester opticalTester)
        {
            var flexItems = new List<FlexItem>();

            // Group ids start at 1 and follow table order.
            int i = 0;
            foreach (var apiOpticalTesterTable in opticalTester.Tables)
            {
                // A null note is normalized to an empty string.
                var note = string.IsNullOrEmpty(apiOpticalTesterTable.Note) ? "" : apiOpticalTesterTable.Note;
                // All rows of a table share this one GroupProperties instance, so the group's id
                // and note are held in one place.
                var groupProperties = new FlexItem.GroupProperties(this) {Id = ++i, Note = note};

                foreach (var apiOpticalTesterValue in apiOpticalTesterTable.Rows)
                {
                    // Each Rows key is a wavelength, and each entry becomes one FlexItem.
                    flexItems.Add(CreateFlexItem(groupProperties, apiOpticalTesterTable.DateTime, apiOpticalTesterValue.Key, apiOpticalTesterValue.Value));
                }
            }

            FlexItems = new ObservableCollection<FlexItem>(flexItems);
            NotifyAll();
        }

        /// <summary>
        /// Each direction (Ab, Ba) is mapped the same way. A reference with no loss is shown as
        /// power. A reference plus a loss gives power = loss + reference, for example -10 dBm and
        /// 2.5 dB give -7.5. Without a reference, power, reference and loss stay unset even if a
        /// loss is present. ORL and threshold are copied whenever the direction exists.
        /// </summary>
        private FlexItem CreateFlexItem(FlexItem.GroupProperties group, string dateTime, string wavelength, ApiOpticalTesterValue row)
        {
            var flexItem = new FlexItem(ThresholdChecker)
            {
                Group = @group,
                Wavelength = wavelength,
                DateTime = dateTime.FromIso8601String(),
            };

            var ab = row.Ab;
            if (ab != null)
            {
                if (ab.ReferencePowerdBm != null && ab.InsertionLossdB == null)
                    flexItem.AbPower = ab.ReferencePowerdBm;
                else if (ab.ReferencePowerdBm != null && ab.InsertionLossdB != null)
                {
                    flexItem.AbReference = ab.ReferencePowerdBm;
                    flexItem.AbLoss = ab.InsertionLossdB;
                    flexItem.AbPower = ab.InsertionLossdB + ab.ReferencePowerdBm;
                }
                flexItem.AbOrl = ab.OpticalReturnLossPositivedB;
                flexItem.AbThreshold = ab.ThresholddBm;
            }

            // Same mapping for the reverse direction.
            var ba = row.Ba;
            if (ba != null)
            {
                if (ba.ReferencePowerdBm != null && ba.InsertionLossdB == null)
                    flexItem.BaPower = ba.ReferencePowerdBm;
                else if (ba.ReferencePowerdBm != null && ba.InsertionLossdB != null)
                {
                    flexItem.BaReference = ba.ReferencePowerdBm;
                    flexItem.BaLoss = ba.InsertionLossdB;
                    flexItem.BaPower = ba.InsertionLossdB + ba.ReferencePowerdBm;
                }
                flexItem.BaOrl = ba.OpticalReturnLossPositivedB;
                flexItem.BaThreshold = ba.ThresholddBm;
            }

            return flexItem;
        }

        private void InitFlexProps(ApiOpticalTester opticalTester)
        {
            // ToApiOpticalTester reads these back by index 0 to 3, so the order must not change.
            Props = new List<IFlexProp>
            {
                new FlexProp(this, opticalTester.DeviceSerialNumber) {Description = Strings.IDS_Device_Serial_Number},
                new FlexProp(this, opticalTester.JobId) {Description = Strings.IDS_JobId},
                new FlexProp(this, opticalTester.CableId) {Description = Strings.IDS_CableId},
                new FlexProp(this, opticalTester.FiberId) {Description = Strings.IDS_FiberId },
            };
        }
        /// <summary>
        /// Also asks each row to refresh its pass flags. The null check covers calls made before
        /// InitFlexData assigns the collection.
        /// </summary>
        public override void NotifyAll()
        {
            base.NotifyAll();
            NotifyOfPropertyChange(() => IsPass);
            NotifyOfPropertyChange(() => CanUndo);
            NotifyOfPropertyChange(() => CanRedo);
            NotifyOfPropertyChange(() => BidirLossPass);
            if (FlexItems != null)
            {
                foreach (var flexItem in FlexItems)
                {
                    flexItem.NotifyPasses();
                }
            }
        }

        /// <summary>
        /// Uses ReadViewChangedResult first, then EditResult, then FlexItems. Each Group.Id becomes
        /// one table in first-seen order, with DateTime and Note taken from its first row; a null
        /// DateTime is written as an empty string.
        /// </summary>
        public override ApiOpticalTester ToApiOpticalTester()
        {
            var apiOpticalTester = new ApiOpticalTester
            {
                DeviceSerialNumber = ((FlexProp)Props[0]).Value,
                JobId = ((FlexProp)Props[1]).Value,
                CableId = ((FlexProp)Props[2]).Value,
                FiberId = ((FlexProp)Props[3]).Value,
                Tables = new List<ApiOpticalTesterTable>(),
                LengthKm = _lengthKm
            };

            var groupItems = (ReadViewChangedResult ?? EditResult ?? FlexItems.ToList()).GroupBy(x => x.Group.Id);
            // Builds the groups once so the later loop does not run the grouping again.
            var flexItems = groupItems as IGrouping<int, FlexItem>[] ?? groupItems.ToArray();
            foreach (var flexItem in flexItems)
            {
                var table = new ApiOpticalTesterTable();

                apiOpticalTester.Tables.Add(table);
                table.Rows = new Dictionary<string, ApiOpticalTesterValue>();
                table.DateTime = flexItem.First().DateTime?.ToIso8601String() ?? string.Empty;
                table.Note = flexItem.First().Group.Note;

                foreach (var item in flexItem)
                {
                    // Wavelength is the dictionary key, so two rows with the same wavelength in
                    // one group make Add throw ArgumentException. This reverses CreateFlexItem:
                    // with no loss, the stored power goes back as the reference; otherwise the
                    // kept reference is written. Ab and Ba are always created, with null fields
                    // when a direction holds no data.
                    table.Rows.Add(
                        item.Wavelength,
                        new ApiOpticalTesterValue
                        {
                            Ab = new ApiOpticalTesterData
                            {
                                ReferencePowerdBm = item.AbLoss is null ? item.AbPower : item.AbReference,
                                InsertionLossdB = item.AbLoss,
                                OpticalReturnLossPositivedB = item.AbOrl,
                                ThresholddBm = item.AbThreshold
                            },
                            Ba = new ApiOpticalTesterData
                            {
                                ReferencePowerdBm = item.BaLoss is null ? item.BaPower : item.BaReference,
                                InsertionLossdB = item.BaLoss,
                                OpticalReturnLossPositivedB = item.BaOrl,
                                ThresholddBm = item.BaThreshold
                            }
                        }
                    );
                }

            }

            return apiOpticalTester;
        }

        /// <summary>
        /// Recording a new action clears the redo history, so Redo cannot reapply an older branch.
        /// </summary>
        public void PushIntoUndoStack(FlexItem[] itemsToDelete)
        {
            _redoStack.Clear();
            _undoStack.Push(itemsToDelete);
            NotifyOfPropertyChange(() => CanUndo);
            NotifyOfPropertyChange(() => CanRedo);
        }

        /// <summary>
        /// Makes ReadViewChanged false, so the next export falls back to EditResult or FlexItems.
        /// </summary>
        public void CleanupReadViewChanges()
        {
            ReadViewChangedResult = null;
        }
    }
}
