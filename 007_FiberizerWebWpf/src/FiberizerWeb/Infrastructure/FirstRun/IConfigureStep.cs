namespace FiberizerWeb.Infrastructure.FirstRun
{
    /// <summary>
    /// A step of the first run's set-up (OxDatabaseConfigurator): run unless its result is already there.
    /// </summary>
    public interface IConfigureStep
    {
        /// <summary>
        /// True when Run's result already exists, so Run can be left out.
        /// </summary>
        bool ShouldSkip();

        void Run();
    }
}
