using System.Windows;
using System.Windows.Media;

namespace GUISDK.Themes
{
    /// <summary>The client's vector icons, by resource name.</summary>
    public static class PathIconDictionary
    {
        /// <summary>The icon's geometry from the application's resources; null where there is none (or no application).</summary>
        public static Geometry GetTemplateByName(string name)
        {
            return Application.Current == null ? null : Application.Current.TryFindResource(name) as Geometry;
        }
    }
}
