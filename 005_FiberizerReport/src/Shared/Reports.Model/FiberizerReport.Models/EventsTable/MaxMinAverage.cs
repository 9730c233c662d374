/*
 * Holds a running max, min and sum, and Average divides Sum by the count fixed at construction;
 * Max and Min start at opposite extremes.
 */
namespace FiberizerReport
{
    public sealed class MaxMinAverage
    {
        private readonly int _count;

        public MaxMinAverage(int count)
        {
            _count = count;
            Max = double.MinValue;
            Min = double.MaxValue;
        }

        public double Max { get; set; }
        public double Min { get; set; }
        public double Sum { get; set; }

        public double Average
        {
            get { return Sum / _count; }
        }
    }
}
