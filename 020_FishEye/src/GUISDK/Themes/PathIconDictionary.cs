using System.Windows;
using System.Windows.Media;

namespace GUISDK.Themes
{
    /// <summary>The SDK's path icons (menu items' pictures), by resource name.</summary>
    public static class PathIconDictionary
    {
        /// <summary>The application's geometry resource of that name; null where it holds none (the source ships no icon dictionary).</summary>
        public static Geometry GetTemplateByName(string name)
        {
            return Application.Current?.TryFindResource(name) as Geometry;
        }
    }
}
