/*
 * Declares one Visit overload for each concrete file entity class. These are the same ten classes
 * that FileTypeExtension maps to FileType values, so an implementer handles each file kind in its
 * own method.
 */
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
    public interface IFileVisitor
    {
        void Visit(ExcelFile file);
        void Visit(SorFile sorFile);
        void Visit(PdfFile pdfFile);
        void Visit(OxSchemeFile oxSchemeFile);
        void Visit(BidirFile bidirFile);
        void Visit(CompareManyFile compareManyFile);
        void Visit(CableInstanceFile cableInstanceFile);
        void Visit(FiberscopeFile fiberscopeFile);
        void Visit(OpticalTesterFile opticalTesterFile);
        void Visit(LinkMapFile linkMapFile);
    }
}
