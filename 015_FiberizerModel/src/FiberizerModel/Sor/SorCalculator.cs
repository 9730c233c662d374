using Brasazo.FiberizerModel.Utils;
using Brasazo.SharedCommons;

using System;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public static class SorCalculator
    {
        // It's ok to use approximated value of reflectance if
        // LevelAt(M5) - LevelAt(M5 - EventPropagationTime) < 0.001 dB (min difference between levels)
        // try to calculate manually and you will see that reflectance is overestimated about 10 000 000 times.
        public static readonly Db DefaultLevelsDelta = (Db) 0.001;

        public static Db GetReflectance(Db d, Ns p, Db bc)
        {
            if (d <= 0)
            {
                d = DefaultLevelsDelta;
            }
            var callibratedPl = Brasazo.SharedCommons.SorMath.PowW((double)d) - 1.0;
            var result = 10 * Math.Log10(callibratedPl * (double)p) + bc;
            return result;
        }
    }
}
