/*
 * A file entity subtype stored in the shared file table; Accept hands it to the visitor overload
 * taking this type.
 */
using Fiberizer.Dal;
using Fiberizer.Dal.Utils;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{

    [PlatformAwareTable("file.Files")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class LinkMapFile : File
    {
        public override void Accept(IFileVisitor v)
        {
            v.Visit(this);
        }
    }
}
