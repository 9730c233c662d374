namespace FiberizerApi.DAL.Models.FileType
{
    /// <summary>
    /// Kinds of files of a project. Several generations of names stand for the same kind: they share its value.
    /// </summary>
    public enum FileType
    {
        Sor,
        Pdf,
        Excel,
        Bidir,
        CompareMany,
        OxScheme,
        CableInstance,
        Fiberscope,
        OpticalTester,
        LinkMap,
        Otdr,
        Rtu,

        TtSor = Sor,
        ModuleExSor = Sor,
        FiberTest = Sor,
        TtPdf = Pdf,
        VScoutPdf = Pdf,
        TtExcel = Excel,
        Excel2003 = Excel,
        BidirOrLinear = Bidir,
        Compare = CompareMany,
        SorCompare = CompareMany,
        TtOx = OxScheme,
        NetworkScheme = OxScheme,
        TtFiberscope = Fiberscope,
        PngJpegGif = Fiberscope,
        MpoView = Fiberscope,
        TtOlts = OpticalTester,
        ModuleOpticalTesterResult = OpticalTester,
        OpticalTesterData = OpticalTester,
        OltsBrasator = OpticalTester,
        TtMap = LinkMap,
        ModuleLinkMap = LinkMap,
        VScoutJsonData = LinkMap,
        Scout = LinkMap,
    }
}
