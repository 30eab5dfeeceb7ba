/*
 * Holds one translated no-connection label, fetched on each read from the key
 * "Configurator.MDtest.NoConnectionLabel".
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class MDtest
    {
      public static string NoConnectionLabel => LocalizationManager.Instance.Translate("Configurator.MDtest.NoConnectionLabel");
    }
  }
}
