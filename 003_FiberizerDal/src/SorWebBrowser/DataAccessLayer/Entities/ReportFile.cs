/*
 * Abstract intermediate file type with no members of its own; any concrete subclass must still
 * implement Accept.
 */
using Fiberizer.Dal.Context.Helper;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    public abstract class ReportFile : File
    {
    }
}
