/*
 * Two relation kinds: Embedded, value 0, and Related, value 1.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    public enum RelationEnum { Embedded, Related, }
}
