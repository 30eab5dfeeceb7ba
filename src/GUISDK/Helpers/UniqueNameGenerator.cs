using System.Collections.Generic;
using System.Linq;

namespace GUISDK.Helpers
{
    /// <summary>A name not yet taken: the name itself, else the name with the first free number (suffixFormat, e.g. " {0}").</summary>
    public static class UniqueNameGenerator
    {
        public static string GenerateUniqueName(string name, IEnumerable<string> existingNames, string suffixFormat)
        {
            var taken = new HashSet<string>(existingNames.Where(n => n != null));
            if (!taken.Contains(name))
                return name;
            for (int i = 2; ; i++)
            {
                var candidate = name + string.Format(suffixFormat, i);
                if (!taken.Contains(candidate))
                    return candidate;
            }
        }
    }
}
