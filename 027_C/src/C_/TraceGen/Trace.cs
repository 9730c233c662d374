namespace TraceGen
{
    /// <summary>
    /// Scattering trace sampled at a fixed time step
    /// </summary>
    public class Trace
    {
        public double Resolution { get; internal set; }
        public double[] Points { get; internal set; }
    }
}
