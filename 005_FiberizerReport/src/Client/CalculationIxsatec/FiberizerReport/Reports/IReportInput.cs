namespace FiberizerReport
{
    // A measurement file as a report takes it (a SOR trace, an OLTS or fiberscope file, a link map).
    public interface IReportInput
    {
    }
}
