using System.Windows;
using System.Windows.Media;

namespace GUISDK.Themes
{
    /// <summary>The SDK's path icons (menu items' pictures), by resource name.</summary>
    public static class PathIconDictionary
    {
        /// <summary>The application's geometry resource of that name; null where it holds none (the source ships no icon dictionary).</summary>
        /// (A path geometry, as 091's unified search filter takes it: another geometry is converted.)
        public static PathGeometry GetTemplateByName(string name)
        {
            var geometry = Application.Current?.TryFindResource(name) as Geometry;
            return geometry == null ? null : geometry as PathGeometry ?? PathGeometry.CreateFromGeometry(geometry);
        }
    }
}
