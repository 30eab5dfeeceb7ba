/*
 * Exposes the network-drive editor's error, confirmation and heading texts as static properties,
 * each translating "Configurator.NetworkDriveEditorWnd." plus its own name through the shared
 * translator on every read.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class NetworkDriveEditorWnd
    {
      public static string AddNetworkDiskError => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.AddNetworkDiskError");
      public static string ApplySettingsConfirm => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.ApplySettingsConfirm");
      /// <summary>
      /// The empty-field messages use three separate keys (authentication info, drive letter,
      /// path), so each check can show its own translated text.
      /// </summary>
      public static string EmptyAuthInfo => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.EmptyAuthInfo");
      public static string EmptyDriveLetterError => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.EmptyDriveLetterError");
      public static string EmptyPathError => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.EmptyPathError");
      public static string Attention => LocalizationManager.Instance.Translate("Configurator.NetworkDriveEditorWnd.Attention");
    }
  }
}
