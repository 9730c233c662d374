/*
 * Names thumb directions with compass letters, from All at zero through single letters and letter
 * pairs numbered one to sixteen.
 */
using System;

namespace FiberizerWeb.AbstractUi.PanAndZoom

{
    [Flags]
    public enum ThumbDirection
    {
        All = 0,
        N = 1,
        E = 2,
        W = 3,
        S = 4,
        Ne = 5,
        Nw = 6,
        Ns = 7,
        En = 8,
        Ew = 9,
        Es = 10,
        Wn = 11,
        We = 12,
        Ws = 13,
        Sn = 14,
        Se = 15,
        Sw = 16
    }
}
