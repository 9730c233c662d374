using System;
using System.Collections.Generic;
using System.IO;

namespace Fiberizer.Common
{
    // Hands out names not given before (sheet names of a merged report, file names in a zip): a name already taken
    // gets " (2)", " (3)"... before its extension. Names compare ignoring case.
    public class DuplicateNameEliminator
    {
        private readonly HashSet<string> _names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void Using(string name)
        {
            _names.Add(name);
        }

        public string GetAndRemember(string name)
        {
            var result = name;
            for (var i = 2; _names.Contains(result); i++)
                result = Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name);
            _names.Add(result);
            return result;
        }
    }
}
