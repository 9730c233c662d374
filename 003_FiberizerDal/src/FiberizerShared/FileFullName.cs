/*
 * Holds a file name and its extension as separate strings.
 */
namespace FiberizerShared
{
    public class FileFullName
    {
        public string Name { get; set; }

        public string Extenstion { get; set; }
    }
}
