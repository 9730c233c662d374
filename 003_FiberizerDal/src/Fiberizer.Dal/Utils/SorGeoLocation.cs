using System.Linq;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer.OtdrDataFormat;

namespace Fiberizer.Dal.Utils
{
    public class GeoLocation
    {
        public GeoAngle Latitude { get; set; }

        public GeoAngle Longitude { get; set; }
    }

    public static class SorGeoLocationExtensions
    {
        /// <summary>
        /// Where the trace was measured: the GPS position of its first landmark that has one
        /// (SR-4731 link parameters, each angle written as the digits ±DDDMMSSCC); null when none has, or its digits are no angle.
        /// </summary>
        public static GeoLocation GetSorGeoLocation(this OtdrDataKnownBlocks sorData)
        {
            // The first landmark with any non-zero coordinate is used; a position of exactly 0,0
            // counts as no position.
            var landmark = sorData.LinkParameters?.LandmarkBlocks?.FirstOrDefault(x => x.GpsLatitude != 0 || x.GpsLongitude != 0);
            try
            {
                return landmark == null
                    ? null
                    : new GeoLocation { Latitude = ToGeoAngle(landmark.GpsLatitude), Longitude = ToGeoAngle(landmark.GpsLongitude) };
            }
            catch (System.ArgumentException)
            {
                // An ArgumentException while building either angle gives null instead of
                // propagating.
                return null;
            }
        }

        private static GeoAngle ToGeoAngle(int ddmmsscc)
        {
            var value = System.Math.Abs(ddmmsscc);
            // Splits the absolute digits, and the sign only sets the negative flag: -55301250
            // gives 55, 30, 12, 50, negative.
            return new GeoAngle(value / 1000000, value / 10000 % 100, value / 100 % 100, value % 100, ddmmsscc < 0);
        }
    }
}
