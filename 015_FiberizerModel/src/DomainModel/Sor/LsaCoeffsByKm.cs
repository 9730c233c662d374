/*
 * Holds straight-line coefficients for y = K·x + L in two forms, one per distance and one per Owt
 * position. LsaCoeffsByOwt can evaluate a raw position directly, or it can first map an Owt
 * position into RawOwt space through the target data's transform. Subtracting two instances gives
 * the line of their difference. MinMax records the extremes of a range with their positions and
 * indices.
 */
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public struct LsaCoeffsByKm
    {
        public LsaCoeffsByKm(DbByKm k, Db l)
            : this()
        {
            K = k;
            L = l;
        }
        public DbByKm K { get; private set; }
        public Db L { get; private set; }


        /// <summary>
        /// With K = 0.2 dB/km, x = 10 km and L = 1 dB, the result is 3 dB.
        /// </summary>
        public Db F(Len x)
        {
            return K * x + L;
        }
    }

    public struct LsaCoeffsByOwt
    {
        public LsaCoeffsByOwt(DbByOwt k, Db l)
            : this()
        {
            K = k;
            L = l;
        }
        public DbByOwt K { get; private set; }
        public Db L { get; private set; }


        /// <summary>
        /// The position is mapped into RawOwt space before the line is evaluated, so K and L must
        /// be expressed per raw position. Passing a position that is already raw would transform it
        /// twice.
        /// </summary>
        public Db F_Owt(Owt x, ISorDataView sorData)
        {
            var t = sorData.Target.GetTransform(Space.Owt, Space.RawOwt);
            var o = (Owt)t.TransformX(x.Value);
            return F_RawOwt(o);
        }

        public Db F_RawOwt(Owt x)
        {
            return K * x + L;
        }

        /// <summary>
        /// K and L are subtracted separately, so F of the result at any x equals the difference of
        /// the two lines' values at that x.
        /// </summary>
        public static LsaCoeffsByOwt operator -(LsaCoeffsByOwt x, LsaCoeffsByOwt y)
        {
            return new LsaCoeffsByOwt(x.K - y.K, x.L - y.L);
        }
    }


    public struct MinMax
    {
        public Db MinY { get; private set; }
        public Db MaxY { get; private set; }

        public Owt MinX { get; private set; }
        public Owt MaxX { get; private set; }

        public int IndexMin { get; private set; }
        public int IndexMax { get; private set; }

        public Db Delta
        {
            // For MinY = -10 dB and MaxY = -4 dB, Delta is 6 dB.
            get { return MaxY - MinY; }
        }
        public MinMax(Db minY, Db maxY, Owt minX, Owt maxX, int indexMin, int indexMax)
            : this()
        {
            MinY = minY;
            MaxY = maxY;
            MinX = minX;
            MaxX = maxX;
            IndexMin = indexMin;
            IndexMax = indexMax;
        }

    }
}
