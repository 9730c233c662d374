namespace FiberizerApi.Shared.Models
{
    public class ApiOtherEndInfo
    {
        /// <summary>
        /// Расстояние начал волокна до начального события (индекс = номер волокна)
        /// </summary>
        public double[] BeginOfFiberDistances;

        /// <summary>
        /// Расстояние начал волокна до окончания волокна (индекс = номер волокна)
        /// </summary>
        public double[] EndOfFiberDistances;

        /// <summary>
        /// Смещение длины траса от длины кабеля.
        /// </summary>
        public double SpanBeginOffsetDistance;
    }
}
