/*
 * Provides the motion-detection zone editor's texts as static properties, each translating the
 * literal key "Configurator.MDZoneEditor." plus its own name through the shared
 * LocalizationManager instance on every read. Nothing is cached, and the key literal alone decides
 * which entry is returned.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class MDZoneEditor
    {
      /// <summary>
      /// Minimum limits are declared height, dialog title, then width, while the maximum limits run
      /// width then height; declaration order has no effect because each property looks up only its
      /// own key.
      /// </summary>
      public static string MinimalObjectHeight => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MinimalObjectHeight");
      public static string MinimalObjectSizeDialogTitle => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MinimalObjectSizeDialogTitle");
      public static string MinimalObjectWidth => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MinimalObjectWidth");
      public static string MaximalObjectWidth => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MaximalObjectWidth");
      public static string MaximalObjectHeight => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MaximalObjectHeight");
      public static string AddNewZoneTooltip => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.AddNewZoneTooltip");
      public static string DeleteZoneTooltip => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.DeleteZoneTooltip");
      /// <summary>
      /// This key spells ToolTip with a capital T while the two above use Tooltip, and since keys
      /// are case-sensitive literals each must match its entry exactly.
      /// </summary>
      public static string DrawZoneToolTip => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.DrawZoneToolTip");
      public static string InteractiveSizeSetterWindowName => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.InteractiveSizeSetterWindowName");
      /// <summary>
      /// Separate Min and Max headers plus an overall ObjectsSizeLimits title give three
      /// independent entries for the size-limit section.
      /// </summary>
      public static string MinObjectsSizeLimitsHeader => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MinObjectsSizeLimitsHeader");
      public static string MaxObjectsSizeLimitsHeader => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.MaxObjectsSizeLimitsHeader");
      public static string ObjectsSizeLimits => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.ObjectsSizeLimits");
      public static string Zone => LocalizationManager.Instance.Translate("Configurator.MDZoneEditor.Zone");
    }
  }
}
