using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.FiberizerModel.Extensions
{
    /// <summary>
    /// Where the markers of an event go around its location, in km: M3 one pulse length (the dead zone) and two points past
    /// the event, M2 and M4 two points before the event they end at.
    /// </summary>
    public static class SorDataMarkersExtensions
    {
        public static double GetM3Delta(this SorData sorData)
        {
            var pulse = sorData.DataPoints.DataSpacing[0];
            return new Owt(pulse.Length.Value * 5).ToLen(sorData.RefractionIndex).Value + sorData.GetM2M4Delta();
        }

        public static double GetM2M4Delta(this SorData sorData)
        {
            return 2 * sorData.DataPoints.DataSpacing[0].DataSpacing.ToLen(sorData.RefractionIndex).Value;
        }
    }
}
