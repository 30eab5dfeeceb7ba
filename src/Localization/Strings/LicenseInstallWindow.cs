/*
 * Exposes four license-window texts as static properties, each of which asks the shared
 * LocalizationManager instance to translate a fixed key every time it is read. Every key is
 * "Configurator.LicenseInstallWindow." followed by the property name, and nothing is stored
 * between reads.
 */
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using Localization;
using Localization.Strings;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static partial class LicenseInstallWindow
    {
      public static string NetworkKeysHelpText => LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.NetworkKeysHelpText");
      /// <summary>
      /// The soft and USB WithNetworkLicensing hints use separate keys, so each can carry its own
      /// translated wording.
      /// </summary>
      public static string SoftLicenseHint1WithNetworkLicensing => LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftLicenseHint1WithNetworkLicensing");
      public static string UsbLicenseHint1WithNetworkLicensing => LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.UsbLicenseHint1WithNetworkLicensing");
      public static string SoftKeysAvailableSelectorReceivingKeys => LocalizationManager.Instance.Translate("Configurator.LicenseInstallWindow.SoftKeysAvailableSelectorReceivingKeys");
    }
  }
}
