/*
 * Enumerations for fiber mode, fiberscope device kind and fiberscope analysis outcome, each with
 * Unknown as its zero default.
 */
namespace FiberizerReport
{
    public enum ApiFiberMode
    {
        Unknown,
        SingleMode,
        MultiMode
    }

    public enum ApiFiberScope
    {
        Unknown,
        Lightel,
        Veex
    }

    public enum ApiFiberscopeAnalyzeResult
    {
        /// <summary>
        /// The result is unknown, e.g. not analysed.
        /// </summary>
        Unknown,
        Pass,
        Fail,
        NoCenter,
        NoFocus,
        NoFiber,
        Shake,
        MissingAnalyzedData
    }
}
