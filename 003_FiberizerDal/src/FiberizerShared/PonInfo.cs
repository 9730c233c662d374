namespace FiberizerShared
{
    /// <summary>
    /// A PON events template: the key event of the splitter and the direction of the measurement (to or from the ONT).
    /// </summary>
    public class PonInfo
    {
        public int SplitterIndex { get; set; }

        public bool ToOnt { get; set; }
    }
}
