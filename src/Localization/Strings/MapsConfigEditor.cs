/*
 * Exposes the map editor's action, hint and default-name texts as static properties, each
 * translating "Configurator.MapsConfigEditor." plus its own name through the shared translator on
 * every read, with nothing stored.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class MapsConfigEditor
    {
      public static string Delete => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.Delete");
      public static string DeleteMapFromTemplate => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.DeleteMapFromTemplate");
      public static string DeleteProfileHint => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.DeleteProfileHint");
      public static string MoveDown => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.MoveDown");
      public static string MoveUp => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.MoveUp");
      /// <summary>
      /// The default names for new profiles and templates are separate keys, and each read returns
      /// the translator's current text rather than a fixed value.
      /// </summary>
      public static string NewProfileDefaultName => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.NewProfileDefaultName");
      public static string NewTemplateDefaultName => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.NewTemplateDefaultName");
      public static string Rename => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.Rename");
      public static string EditPermission => LocalizationManager.Instance.Translate("Configurator.MapsConfigEditor.EditPermission");
    }
  }
}
