/*
 * A file entity subtype kept in the shared file table; Accept hands it to the visitor overload for
 * this exact type.
 */
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("file.Files")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class CompareManyFile : File
    {
        public override void Accept(IFileVisitor v)
        {
            v.Visit(this);
        }
    }
}
