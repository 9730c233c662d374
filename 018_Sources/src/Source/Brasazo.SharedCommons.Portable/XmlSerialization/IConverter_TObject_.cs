/*
 * Declares a converter that turns an object into a string and back.
 */
using Brasazo.PortableGeometry;

namespace Brasazo.SharedCommons.XmlSerialization
{
    public interface IConverter
    {
        string ToString(object value);
         object FromString(string value);
    }
}
