/*
 * Maps each pair of a display mode and a UnitOfDistance to a unit label, a localizable label, a
 * coefficient and a digit count. All of them are built once in the static constructor into a
 * nested dictionary. The four public getters each index by mode first and unit second, then return
 * one field of the matching entry. Several units share one entry object, so Meters and Kilometers
 * in slope mode both return the same dB/km setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Languages;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Shared.MarkupExt
{
    public static class DistanceUnitSettings
    {
        private const double FeetCoeff = 3280.839895013;
        private const double MileCoeff = 0.6213711922373;

        /// <summary>
        /// TENTH, PreciseDistance and RepresentingDistanceMode have the same value as Distance.
        /// Passing any of them selects the Distance table; they are not separate keys.
        /// </summary>
        public enum DistanceUnitMode { Distance, Slope, MeterAndFeet, TENTH = Distance, PreciseDistance = Distance, RepresentingDistanceMode = Distance }
        
        /// <summary>
        /// Holds one unit's display data; one instance can sit under several units and modes at
        /// once.
        /// </summary>
        class DistanceUnitSetting
        {
            public double FromKmCoeff { get; set; }
            public string Text { get; set; }
            public Func<System.Globalization.CultureInfo, string> GetLocalizedText { get; set; }
            public int Accuracy { get; set; }
        }

        /// <summary>
        /// The outer key is the mode and the inner key is the unit; it is assigned only in the
        /// static constructor.
        /// </summary>
        private static Dictionary<DistanceUnitMode, Dictionary<UnitOfDistance, DistanceUnitSetting>> _settings;

        static DistanceUnitSettings()
        {
            // Text is read once here, while GetLocalizedText defers the resource lookup to
            // whatever culture is passed later.
            DistanceUnitSetting meters = new DistanceUnitSetting { Accuracy = 2, FromKmCoeff = 1000, Text = Strings.IDS_Units_m, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_m)) };
            DistanceUnitSetting feet = new DistanceUnitSetting { Accuracy = 1, FromKmCoeff = FeetCoeff, Text = Strings.IDS_Units_ft, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_ft))};
            DistanceUnitSetting km = new DistanceUnitSetting { Accuracy = 5, FromKmCoeff = 1, Text = Strings.IDS_Units_km, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_km))};
            DistanceUnitSetting kf = new DistanceUnitSetting { Accuracy = 4, FromKmCoeff = FeetCoeff / 1000, Text = Strings.IDS_Units_kf, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_kf))};
            DistanceUnitSetting mi = new DistanceUnitSetting { Accuracy = 5, FromKmCoeff = MileCoeff, Text = Strings.IDS_Units_mi, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_mi))};
            DistanceUnitSetting dBkm = new DistanceUnitSetting { Accuracy = 3, FromKmCoeff = 1, Text = Strings.IDS_Units_dB + "/" + Strings.IDS_Units_km, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_dB), nameof(Strings.IDS_Units_km))};
            // Slope coefficients are the reciprocals of the distance ones: kf uses FeetCoeff/1000
            // while dB/kf uses 1000/FeetCoeff, and mi uses MileCoeff while dB/mi uses 1/MileCoeff.
            DistanceUnitSetting dBkf = new DistanceUnitSetting { Accuracy = 3, FromKmCoeff = 1000 / FeetCoeff, Text = Strings.IDS_Units_dB + "/" + Strings.IDS_Units_kf, GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_dB), nameof(Strings.IDS_Units_kf))};
            DistanceUnitSetting dBmi = new DistanceUnitSetting { Accuracy = 3, FromKmCoeff = 1 / MileCoeff, Text = Strings.IDS_Units_dB + "/" + Strings.IDS_Units_mi , GetLocalizedText = TranslateLater(nameof(Strings.IDS_Units_dB), nameof(Strings.IDS_Units_mi))};

            var distanceModes = new Dictionary<UnitOfDistance, DistanceUnitSetting>
            {
                { UnitOfDistance.Kilometers, km },
                { UnitOfDistance.Meters, meters },
                { UnitOfDistance.Feet, feet },
                { UnitOfDistance.Kiloft, kf },
                { UnitOfDistance.Miles, mi }
            };

            var slopeModes = new Dictionary<UnitOfDistance, DistanceUnitSetting>
            {
                { UnitOfDistance.Kilometers, dBkm },
                { UnitOfDistance.Meters, dBkm },
                { UnitOfDistance.Feet, dBkf },
                { UnitOfDistance.Kiloft, dBkf },
                { UnitOfDistance.Miles, dBmi }
            };

            // Kilometers and Miles fall back to meters and Kiloft to feet, so this mode only ever
            // yields one of those two settings.
            var meterAndFeetModes = new Dictionary<UnitOfDistance, DistanceUnitSetting>
            {
                { UnitOfDistance.Kilometers, meters },
                { UnitOfDistance.Meters, meters },
                { UnitOfDistance.Feet, feet },
                { UnitOfDistance.Kiloft, feet },
                { UnitOfDistance.Miles, meters }
            };
            
            _settings = new Dictionary<DistanceUnitMode, Dictionary<UnitOfDistance, DistanceUnitSetting>>
            {
                { DistanceUnitMode.Distance, distanceModes },
                { DistanceUnitMode.Slope, slopeModes },
                { DistanceUnitMode.MeterAndFeet, meterAndFeetModes }
            };
        }

        /// <summary>
        /// Captures the resource keys and returns a delegate. For a given culture it looks up each
        /// key and joins the results with a slash, so the dB and km keys give the dB/km form and a
        /// single key gives just that string.
        /// </summary>
        private static Func<System.Globalization.CultureInfo, string> TranslateLater(params string[] keys)
        {
            return ci => string.Join("/", keys.Select(key => Strings.ResourceManager.GetString(key, ci)));
        }

        /// <summary>
        /// If the mode or unit value is absent from the tables, the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetText(UnitOfDistance distanceUnit, DistanceUnitMode mode)
        {
            return _settings[mode][distanceUnit].Text;
        }

        /// <summary>
        /// Unlike GetText, this resolves the label against the given culture on every call.
        /// </summary>
        public static string GetLocalizedText(UnitOfDistance distanceUnit, DistanceUnitMode mode, System.Globalization.CultureInfo cultureInfo)
        {
            return _settings[mode][distanceUnit].GetLocalizedText(cultureInfo);
        }

        public static double GetFromKmCoeff(UnitOfDistance distanceUnit, DistanceUnitMode mode)
        {
            return _settings[mode][distanceUnit].FromKmCoeff;
        }

        /// <summary>
        /// Returns the digit count stored for the entry, such as 5 for km and 2 for m.
        /// </summary>
        public static int GetAccuracy(UnitOfDistance distanceUnit, DistanceUnitMode mode)
        {
            return _settings[mode][distanceUnit].Accuracy;
        }
    }
}
