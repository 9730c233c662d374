using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.VScout
{
    // The split of a link map connector's splitter, "inputs x outputs" (SplitterRatioHelper reads the display name).
    public enum SplitterRatio
    {
        NotPresent,
        [DisplayName("1x2")] OneToTwo,
        [DisplayName("1x4")] OneToFour,
        [DisplayName("1x8")] OneToEight,
        [DisplayName("1x16")] OneToSixteen,
        [DisplayName("1x32")] OneToThirtyTwo,
        [DisplayName("1x64")] OneToSixtyFour,
        [DisplayName("1x128")] OneToHundredTwentyEight,
        [DisplayName("2x2")] TwoToTwo,
        [DisplayName("2x4")] TwoToFour,
        [DisplayName("2x8")] TwoToEight,
        [DisplayName("2x16")] TwoToSixteen,
        [DisplayName("2x32")] TwoToThirtyTwo,
        [DisplayName("2x64")] TwoToSixtyFour
    }
}
