/*
 * Builds report rows for one wavelength from an ApiOpticalTesterValue, using two row types that
 * read the same Ab and Ba readings in different ways. Each constructor copies the readings once
 * into settable properties. After that, every pass flag and threshold is recomputed on each read
 * by asking the optional IOltsThresholdChecker and its CheckerSettings about the row's Wavelength.
 * Without a checker, every pass flag reads true and every threshold reads null.
 * ReportOpticalTesterData2 rounds values to two decimals and keeps losses as given, negating them
 * only when handing them to the checker, while ReportOpticalTesterData stores insertion loss
 * already negated and unrounded.
 */
using System;
using System.Linq;
using Brasazo.SorExaminer.EventsTable;
using FiberizerApi.Shared.Models.OpticalTester;
using Fiberizer.Common;

namespace FiberizerReport
{
    public class ReportOpticalTesterData2
    {
        /// <summary>
        /// Kept for the getters, which query it on every read rather than caching, so a changed
        /// Wavelength or checker setting is seen on the next read.
        /// </summary>
        private readonly IOltsThresholdChecker _thresholdChecker;

        public ReportOpticalTesterData2(string wavelength, double defaultThreshold, ApiOpticalTesterValue value,
            IOltsThresholdChecker thresholdChecker = null)
        {
            Wavelength = wavelength;

            var ab = value.Ab;
            if (ab != null)
            {
                // Reference power with no loss: the reference itself is shown as the power, and
                // AbReference and AbLoss stay null.
                if (ab.ReferencePowerdBm != null && ab.InsertionLossdB == null)
                {
                    AbPower = Round(ab.ReferencePowerdBm);
                }
                else if (ab.ReferencePowerdBm != null && ab.InsertionLossdB != null)
                {
                    AbReference = Round(ab.ReferencePowerdBm);
                    AbLoss = Round(ab.InsertionLossdB);
                    AbPower = Round(ab.InsertionLossdB + ab.ReferencePowerdBm);
                }
                // ORL and threshold are taken whichever power/loss case applied; the threshold
                // falls back to defaultThreshold when the reading has none.
                AbOrl = Round(ab.OpticalReturnLossPositivedB);
                AbThreshold = Round(ab.ThresholddBm ?? defaultThreshold);
            }

            // Same rules as the Ab block. BaThreshold calls Math.Round directly because the
            // coalesced value is never null, which gives the same result as Round.
            var ba = value.Ba;
            if (ba != null)
            {
                if (ba.ReferencePowerdBm != null && ba.InsertionLossdB == null)
                {
                    BaPower = Round(ba.ReferencePowerdBm);
                }
                else if (ba.ReferencePowerdBm != null && ba.InsertionLossdB != null)
                {
                    BaReference = Round(ba.ReferencePowerdBm);
                    BaLoss = Round(ba.InsertionLossdB);
                    BaPower = Round(ba.InsertionLossdB + ba.ReferencePowerdBm);
                }
                BaOrl = Round(ba.OpticalReturnLossPositivedB);
                BaThreshold = Math.Round(ba.ThresholddBm ?? defaultThreshold, 2);
            }

            IsOnlyAbDirection = CheckOnlyDirection(value);
            _thresholdChecker = thresholdChecker;
        }

        /// <summary>
        /// Treats the Ba reading as absent when it is null, or when its insertion loss, ORL and
        /// reference power are each null or exactly 0; any one nonzero value gives false. Example:
        /// loss 0, ORL null and reference 0 give true, while an ORL of 35 alone gives false.
        /// </summary>
        private bool CheckOnlyDirection(ApiOpticalTesterValue value)
        {
            if (value.Ba == null)
                return true;

            if (!value.Ba.InsertionLossdB.HasValue || value.Ba.InsertionLossdB.Value == 0)
            {
                if (!value.Ba.OpticalReturnLossPositivedB.HasValue || value.Ba.OpticalReturnLossPositivedB.Value == 0)
                {
                    if (!value.Ba.ReferencePowerdBm.HasValue || value.Ba.ReferencePowerdBm.Value == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsOnlyAbDirection { get; }
        public string Wavelength { get; set; }

        /// <summary>
        /// The checker receives the loss negated (0.5 becomes -0.5), matching the sign
        /// ReportOpticalTesterData stores. A null loss is passed through as null, and the checker
        /// decides the outcome.
        /// </summary>
        public bool? AbLossPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, AbLoss != null ? -AbLoss : null, Wavelength)
            : true;

        public double? AbLoss { get; set; }
        public bool AbLossHide { get; set; }

        /// <summary>
        /// ORL is passed to the checker unchanged, unlike loss.
        /// </summary>
        public bool? AbOrlPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.OpticalReturnLoss, AbOrl, Wavelength)
            : true;
        public double? AbOrl { get; set; }
        public bool AbOrlHide { get; set; }

        /// <summary>
        /// Power is judged only when there is no loss; once AbLoss is set, the power was derived
        /// from it and is reported as passing.
        /// </summary>
        public bool? AbPowerPass => AbLoss != null
            ? true
            : _thresholdChecker != null ? _thresholdChecker.IsPassOlts(OltsThresholdMode.ReferencePower, AbPower, Wavelength) : true;
        public double? AbPower { get; set; }
        public bool AbPowerHide { get; set; }

        public double? AbReference { get; set; }
        public bool AbReferenceHide { get; set; }
        public double? AbThreshold { get; set; }

        public bool? BaLossPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, BaLoss != null ? -BaLoss : null, Wavelength)
            : true;

        public double? BaLoss { get; set; }
        public bool BaLossHide { get; set; }

        public bool? BaOrlPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.OpticalReturnLoss, BaOrl, Wavelength)
            : true;
        public double? BaOrl { get; set; }
        public bool BaOrlHide { get; set; }

        public bool? BaPowerPass => BaLoss != null
            ? true
            : _thresholdChecker != null ? _thresholdChecker.IsPassOlts(OltsThresholdMode.ReferencePower, BaPower, Wavelength) : true;
        public double? BaPower { get; set; }
        public bool BaPowerHide { get; set; }

        public double? BaReference { get; set; }
        public bool BaReferenceHide { get; set; }
        public double? BaThreshold { get; set; }

        /// <summary>
        /// Judged as insertion loss on the negated mean, so an average of 0.5 is checked as -0.5.
        /// </summary>
        public bool? AveragePass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, Average != null ? -Average : null, Wavelength)
            : true;

        /// <summary>
        /// Mean of the two already-rounded losses, not rounded again, and null unless both exist.
        /// Example: 0.35 and 0.5 give 0.425.
        /// </summary>
        public double? Average
        {
            get
            {
                if (AbLoss == null || BaLoss == null)
                    return null;

                var avg = (AbLoss + BaLoss) / 2;
                return avg;
            }
        }

        /// <summary>
        /// Rounds to two decimals using Math.Round's default midpoint rule (to even), and keeps
        /// null as null.
        /// </summary>
        private static double? Round(double? value)
        {
            return value != null ? Math.Round(value.Value, 2) : (double?) null;
        }

        /// <summary>
        /// Loss takes precedence: if either loss exists, the loss threshold's minimum is used;
        /// otherwise the power threshold's minimum is used, but only if some power exists. A limit
        /// that is missing or not enabled yields null, and the result is rounded like the measured
        /// values.
        /// </summary>
        public double? MinThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                if (AbLoss != null || BaLoss != null)
                {
                    var lossThreshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold;
                    return Round(lossThreshold?.Min?.IsEnabled == true
                        ? lossThreshold.Min?.Value
                        : null);
                }

                if (AbPower != null || BaPower != null)
                {
                    var powerThreshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold;
                    return Round(powerThreshold?.Min?.IsEnabled == true
                        ? powerThreshold.Min?.Value
                        : null);
                }

                return null;
            }
        }

        /// <summary>
        /// Max counterpart of MinThreshold, with the same loss-over-power precedence and rounding.
        /// </summary>
        public double? MaxThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                if (AbLoss != null || BaLoss != null)
                {
                    var lossThreshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold;
                    return Round(lossThreshold?.Max?.IsEnabled == true
                        ? lossThreshold.Max?.Value
                        : null);
                }

                if (AbPower != null || BaPower != null)
                {
                    var powerThreshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold;
                    return Round(powerThreshold?.Max?.IsEnabled == true
                        ? powerThreshold.Max?.Value
                        : null);
                }

                return null;
            }
        }

        /// <summary>
        /// Shown only when at least one ORL value exists and the ORL limit is enabled for this
        /// wavelength; the value is rounded to two decimals.
        /// </summary>
        public double? OrlThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                if (AbOrl == null && BaOrl == null)
                    return null;

                var threshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.OrlThreshold;
                if (threshold?.IsEnabled != true)
                    return null;

                return Round(threshold == null ? (double?) null : threshold.Value);
            }
        }

        public bool OrlThresholdHide { get; set; }

        /// <summary>
        /// Combines the six directional flags; AveragePass is not part of it. The result is null
        /// only when every flag is null; otherwise a null flag counts as not failing. Example:
        /// {null, true, true, null, true, true} gives true, and any single false gives false.
        /// </summary>
        public bool? IsPass
        {
            get
            {
                if (_thresholdChecker == null)
                    return true;
                bool?[] passed = {
                    AbLossPass, AbOrlPass, AbPowerPass,
                    BaLossPass, BaOrlPass, BaPowerPass
                };

                if (passed.All(x => x == null))
                    return null;

                return passed.All(x => x != false);
            }
        }

        /// <summary>
        /// Passes when the two losses differ by strictly less than the bidirectional limit; a
        /// missing checker, or a missing loss in either reading, passes. Example: against a limit
        /// of 0.25, losses 0.30 and 0.10 pass, while 0.5 and 0.1 (difference 0.4) fail.
        /// </summary>
        public bool BidirLossPass
        {
            get
            {
                if (_thresholdChecker == null)
                    return true;
                if (AbLoss == null || BaLoss == null)
                    return true;

                return Math.Abs(AbLoss.Value - BaLoss.Value) < _thresholdChecker.CheckerSettings.GetBidirLossThreshold();
            }
        }

    }


    /// <summary>
    /// Unrounded variant: insertion loss is stored negated (0.5 becomes -0.5) and every other value
    /// is copied as given, so the checker receives stored values with no further sign change.
    /// </summary>
    public class ReportOpticalTesterData
    {
        private readonly IOltsThresholdChecker _thresholdChecker;

        public ReportOpticalTesterData(string wavelength, double defaultThreshold, ApiOpticalTesterValue value,
            IOltsThresholdChecker thresholdChecker = null)
        {
            Wavelength = wavelength;

            var ab = value.Ab;
            if (ab != null)
            {
                // Negated once here, so AbInsertionLoss and Average already carry the sign the
                // checker is given.
                AbInsertionLoss = ab.InsertionLossdB != null ? -(double) ab.InsertionLossdB : (double?) null;
                AbOpticalReturnLoss = ab.OpticalReturnLossPositivedB;
                AbReferencePower = ab.ReferencePowerdBm;
                // The threshold falls back to defaultThreshold and, unlike in the rounded row, is
                // kept unrounded.
                AbThreshold = ab.ThresholddBm ?? defaultThreshold;
            }

            var ba = value.Ba;
            if (ba != null)
            {
                BaInsertionLoss = ba.InsertionLossdB != null ? -(double) ba.InsertionLossdB : (double?) null;
                BaOpticalReturnLoss = ba.OpticalReturnLossPositivedB;
                BaReferencePower = ba.ReferencePowerdBm;
                BaThreshold = ba.ThresholddBm ?? defaultThreshold;
            }

            IsOnlyAbDirection = CheckOnlyDirection(value);
            _thresholdChecker = thresholdChecker;
        }

        /// <summary>
        /// Same absence test as in ReportOpticalTesterData2: a null Ba, or all three Ba values null
        /// or 0.
        /// </summary>
        private bool CheckOnlyDirection(ApiOpticalTesterValue value)
        {
            if (value.Ba == null)
                return true;

            if (!value.Ba.InsertionLossdB.HasValue || value.Ba.InsertionLossdB.Value == 0)
            {
                if (!value.Ba.OpticalReturnLossPositivedB.HasValue || value.Ba.OpticalReturnLossPositivedB.Value == 0)
                {
                    if (!value.Ba.ReferencePowerdBm.HasValue || value.Ba.ReferencePowerdBm.Value == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsOnlyAbDirection { get; }
        public string Wavelength { get; set; }

        public bool? AbInsertionLossPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, AbInsertionLoss, Wavelength)
            : true;
        public double? AbInsertionLoss { get; set; }

        /// <summary>
        /// Non-nullable; ?? true turns a missing checker into a pass.
        /// </summary>
        public bool AbOpticalReturnLossPass => _thresholdChecker?.IsPassOlts(OltsThresholdMode.OpticalReturnLoss, AbOpticalReturnLoss, Wavelength) ?? true;
        public double? AbOpticalReturnLoss { get; set; }

        /// <summary>
        /// Reference power is judged even when an insertion loss exists, unlike in the rounded row.
        /// </summary>
        public bool AbReferencePowerPass => _thresholdChecker?.IsPassOlts(OltsThresholdMode.ReferencePower, AbReferencePower, Wavelength) ?? true;
        public double? AbReferencePower { get; set; }
        public double? AbThreshold { get; set; }

        public bool? BaInsertionLossPass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, BaInsertionLoss, Wavelength)
            : true;
        public double? BaInsertionLoss { get; set; }

        public bool BaOpticalReturnLossPass => _thresholdChecker?.IsPassOlts(OltsThresholdMode.OpticalReturnLoss, BaOpticalReturnLoss, Wavelength) ?? true;
        public double? BaOpticalReturnLoss { get; set; }

        public bool BaReferencePowerPass => _thresholdChecker?.IsPassOlts(OltsThresholdMode.ReferencePower, BaReferencePower, Wavelength) ?? true;
        public double? BaReferencePower { get; set; }
        public double? BaThreshold { get; set; }

        public bool? AveragePass => _thresholdChecker != null
            ? _thresholdChecker.IsPassOlts(OltsThresholdMode.InsertionLoss, Average, Wavelength)
            : true;

        /// <summary>
        /// Mean of the negated losses. Example: 0.4 and 0.6, stored as -0.4 and -0.6, average to
        /// -0.5, the same value the rounded row hands the checker after negating its 0.5 average.
        /// </summary>
        public double? Average
        {
            get
            {
                if (AbInsertionLoss == null || BaInsertionLoss == null)
                    return null;

                var avg = (AbInsertionLoss + BaInsertionLoss) / 2;
                return avg;
            }
        }

        /// <summary>
        /// If either insertion loss exists, the loss minimum is returned when it is enabled;
        /// otherwise the power minimum is used, with no check that any power was measured. The
        /// settings lookup runs again for each step, and the value is not rounded.
        /// </summary>
        public double? MinThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                if (AbInsertionLoss != null || BaInsertionLoss != null)
                {
                    if (_thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold.Min?.IsEnabled != true)
                        return null;

                    return _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold.Min?.Value;
                }

                if (_thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold.Min?.IsEnabled != true)
                    return null;

                return _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold.Min?.Value;
            }
        }

        /// <summary>
        /// Max counterpart of MinThreshold, with the same precedence and no rounding.
        /// </summary>
        public double? MaxThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                if (AbInsertionLoss != null || BaInsertionLoss != null)
                {
                    if (_thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold.Max?.IsEnabled != true)
                        return null;

                    return _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.LossThreshold.Max?.Value;
                }

                if (_thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold.Max?.IsEnabled != true)
                    return null;

                return _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.PowerThreshold.Max?.Value;
            }
        }

        /// <summary>
        /// Returned whenever the ORL limit is enabled, whether or not any ORL was measured, and
        /// left unrounded.
        /// </summary>
        public double? OrlThreshold
        {
            get
            {
                if (_thresholdChecker == null)
                    return null;

                var threshold = _thresholdChecker.CheckerSettings.GetOltsThreshold(Wavelength)?.OrlThreshold;
                if (threshold?.IsEnabled != true)
                    return null;

                return threshold?.Value;
            }
        }

        /// <summary>
        /// Never null: with no checker, or with all six flags null, it passes; otherwise null flags
        /// are skipped and any false fails. The ORL and power flags are non-nullable, so each
        /// contributes a definite value. AveragePass is not included.
        /// </summary>
        public bool IsPass
        {
            get
            {
                if (_thresholdChecker == null)
                    return true;

                bool?[] passed =
                {
                    AbInsertionLossPass,
                    AbOpticalReturnLossPass,
                    AbReferencePowerPass,
                    BaInsertionLossPass,
                    BaOpticalReturnLossPass,
                    BaReferencePowerPass
                };

                if (passed.All(x => x == null)) return true;

                var values = passed.Where(x => x != null);
                return values.All(x => x != false);
            }
        }


    }
}
