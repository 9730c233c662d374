/*
 * Holds one row of paired readings taken in two directions (the Ab and Ba sets of loss, Orl, power
 * and reference) for a wavelength, and derives pass flags from them through the injected threshold
 * checker. Each setter stores its value and raises change only for that property. The pass flags
 * are computed on every read but are announced only when NotifyPasses is called, so callers should
 * call it after changing readings or checker settings. IsPass and BidirLossPass combine the
 * readings into an overall verdict.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public class FlexItem
        : PropertyChangedBase, IFlexItem
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and read on every flag evaluation, including the
        /// bidirectional loss limit from its CheckerSettings.
        /// </summary>
        private readonly INotifyOltsThresholdChecker _thresholdChecker;
        private DateTime? _dateTime;
        private string _wavelength;
        private double? _abLoss;
        private double? _abOrl;
        private double? _abPower;
        private double? _abReference;
        private double? _baLoss;
        private double? _baOrl;
        private double? _baPower;
        private double? _baReference;

        #endregion

        public GroupProperties Group { get; set; }

        public DateTime? DateTime
        {
            get => _dateTime;
            set
            {
                // Nullable Equals treats two nulls as equal, so writing null over null raises no
                // notification; the other setters return early the same way.
                if (value.Equals(_dateTime)) return;
                _dateTime = value;
                NotifyOfPropertyChange(() => DateTime);
            }
        }

        public string Wavelength
        {
            get => _wavelength;
            set
            {
                if (value == _wavelength) return;
                _wavelength = value;
                NotifyOfPropertyChange(() => Wavelength);
            }
        }

        public double? AbLoss
        {
            get => _abLoss;
            set
            {
                if (value.Equals(_abLoss)) return;
                _abLoss = value;
                NotifyOfPropertyChange(() => AbLoss);
            }
        }

        /// <summary>
        /// The loss is negated before the check, so the checker receives the opposite sign of the
        /// stored value; a null loss stays null and is passed on as null.
        /// </summary>
        public bool? AbLossPass => _thresholdChecker.IsPassOlts(OltsThresholdMode.Loss, -AbLoss, Wavelength);

        public double? AbOrl
        {
            get => _abOrl;
            set
            {
                if (value.Equals(_abOrl)) return;
                _abOrl = value;
                NotifyOfPropertyChange(() => AbOrl);
            }
        }

        public bool? AbOrlPass => _thresholdChecker.IsPassOlts(OltsThresholdMode.Orl, AbOrl, Wavelength);

        public double? AbPower
        {
            get => _abPower;
            set
            {
                if (value.Equals(_abPower)) return;
                _abPower = value;
                NotifyOfPropertyChange(() => AbPower);
            }
        }

        /// <summary>
        /// A present AbLoss makes the power flag true without asking the checker, so power is
        /// judged only when there is no loss reading.
        /// </summary>
        public bool? AbPowerPass => AbLoss != null ? true : _thresholdChecker.IsPassOlts(OltsThresholdMode.Power, AbPower, Wavelength);

        public double? AbReference
        {
            get => _abReference;
            set
            {
                if (value.Equals(_abReference)) return;
                _abReference = value;
                NotifyOfPropertyChange(() => AbReference);
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the readings it raises no change notification and feeds none
        /// of the pass flags.
        /// </summary>
        public double? AbThreshold { get; set; }

        public double? BaLoss
        {
            get => _baLoss;
            set
            {
                if (value.Equals(_baLoss)) return;
                _baLoss = value;
                NotifyOfPropertyChange(() => BaLoss);
            }
        }

        public bool? BaLossPass => _thresholdChecker.IsPassOlts(OltsThresholdMode.Loss, -BaLoss, Wavelength);

        public double? BaOrl
        {
            get => _baOrl;
            set
            {
                if (value.Equals(_baOrl)) return;
                _baOrl = value;
                NotifyOfPropertyChange(() => BaOrl);
            }
        }

        public bool? BaOrlPass => _thresholdChecker.IsPassOlts(OltsThresholdMode.Orl, BaOrl, Wavelength);

        public double? BaPower
        {
            get => _baPower;
            set
            {
                if (value.Equals(_baPower)) return;
                _baPower = value;
                NotifyOfPropertyChange(() => BaPower);
            }
        }

        /// <summary>
        /// Mirrors AbPowerPass for the Ba direction: any BaLoss value forces true.
        /// </summary>
        public bool? BaPowerPass => BaLoss != null ? true : _thresholdChecker.IsPassOlts(OltsThresholdMode.Power, BaPower, Wavelength);

        public double? BaReference
        {
            get => _baReference;
            set
            {
                if (value.Equals(_baReference)) return;
                _baReference = value;
                NotifyOfPropertyChange(() => BaReference);
            }
        }

        public bool? IsPass
        {
            get
            {
                var all = new[] {AbLossPass, AbOrlPass, AbPowerPass, BaLossPass, BaOrlPass, BaPowerPass};
                // Null flags are ignored: the result is null only when all six are null, and
                // otherwise false only if some flag is false. For example {true, null, null, null,
                // null, null} gives true, and adding one false gives false.
                return all.All(x => x == null) ? (bool?) null : all.All(x => x != false);
            }
        }

        /// <summary>
        /// Null unless both directions have a loss; otherwise the absolute difference must be
        /// strictly below the checker's bidirectional threshold, e.g. AbLoss 0.5 and BaLoss 0.3
        /// differ by 0.2 and pass only if the threshold exceeds 0.2.
        /// </summary>
        public bool? BidirLossPass => AbLoss == null || BaLoss == null
                            ? (bool?)null
                            : (Math.Abs((double)AbLoss - (double)BaLoss) < _thresholdChecker.CheckerSettings.GetBidirLossThreshold());

        public double? BaThreshold { get; set; }


        public FlexItem(INotifyOltsThresholdChecker thresholdChecker)
        {
            _thresholdChecker = thresholdChecker;
        }


        /// <summary>
        /// No setter raises change for the derived flags, so this announces all of them, including
        /// IsPass and BidirLossPass, letting bound views re-read them.
        /// </summary>
        public void NotifyPasses()
        {
            NotifyOfPropertyChange(() => AbLossPass);
            NotifyOfPropertyChange(() => AbOrlPass);
            NotifyOfPropertyChange(() => AbPowerPass);
            NotifyOfPropertyChange(() => BaLossPass);
            NotifyOfPropertyChange(() => BaOrlPass);
            NotifyOfPropertyChange(() => BaPowerPass);
            NotifyOfPropertyChange(() => IsPass);
            NotifyOfPropertyChange(() => BidirLossPass);
        }


        #region Nested classes

        /// <summary>
        /// Group data reached through Group; editing the note marks the owning EditingViewModel as
        /// dirty.
        /// </summary>
        public class GroupProperties
            : PropertyChangedBase
        {
            private readonly EditingViewModel _editingViewModel;

            private string _note;

            /// <summary>
            /// Stays -1 until a caller assigns an id.
            /// </summary>
            public int Id { get; set; } = -1;

            public string Note
            {
                get { return _note; }
                set
                {
                    if (_note == value) return;
                    _note = value;
                    // Dirty is set before the notification, so handlers of Note's change already
                    // see IsDirty true.
                    _editingViewModel.IsDirty = true;
                    NotifyOfPropertyChange(() => Note);
                }
            }


            public GroupProperties(EditingViewModel editingViewModel)
            {
                _editingViewModel = editingViewModel;
            }
        }

        #endregion
    }
}   
