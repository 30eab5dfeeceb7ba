/*
 * Supplies the title and subtitle of the mobile-server extra settings window, each translated from
 * its own "Configurator.MobileServerExtraSettingsWindow." key on every read.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class MobileServerExtraSettingsWindow
    {
      public static string Title => LocalizationManager.Instance.Translate("Configurator.MobileServerExtraSettingsWindow.Title");
      public static string SubTitle => LocalizationManager.Instance.Translate("Configurator.MobileServerExtraSettingsWindow.SubTitle");
    }
  }
}
