/*
 * Holds one translated mobile-push setting label, fetched on every read from the key
 * "Configurator.MobileServerExtraSettings.IsMobilePushEnabled".
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class MobileServerExtraSettings
    {
      public static string IsMobilePushEnabled => LocalizationManager.Instance.Translate("Configurator.MobileServerExtraSettings.IsMobilePushEnabled");
    }
  }
}
