using System.IO;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Finds the element at a path of child names (local names, whatever the namespace) in a device's XML reply.
/// </summary>
internal static class XElementSearchTools
{
    /// <summary>The element reached by taking, for each name, the first child of that name; throws when one is missing.</summary>
    public static XElement GetChildElementsOrThrowException(XElement element, params string[] path)
    {
        foreach (var name in path)
        {
            var child = element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (child == null)
                throw new InvalidDataException(string.Format("The reply has no element <{0}> in <{1}>.", name, element.Name.LocalName));
            element = child;
        }
        return element;
    }
}
