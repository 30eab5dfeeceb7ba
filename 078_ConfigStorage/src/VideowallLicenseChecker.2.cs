/*
 * Decides whether video wall use is permitted. UpdateVideowallLicense sets the stored flag to true
 * only when no server's licence parameters disable video walls. CheckVideowallLicense returns true
 * for the first five minutes after construction and the stored flag afterwards. When the flag is
 * false, a check logs unlicensed use: as an error if the whole config lacks video wall support,
 * and as debug otherwise.
 */
using Gardalor.ConfigProviding;
using System;
using System.Diagnostics;
using System.Linq;
using Gardalor.Config;

internal class VideowallLicenseChecker
{
   /// <summary>
   /// Five minutes in milliseconds: 5 × 60 × 1000 = 300000.
   /// </summary>
   private const int ProtectionInterval = 5 * 60 * 1000; 
   private bool videowallLicenseRestricted;
   private readonly Stopwatch sw;
   private readonly ConnectionSettings connectionSettings;

   public VideowallLicenseChecker(ConnectionSettings connectionSettings)
   {
      this.connectionSettings = connectionSettings;
      videowallLicenseRestricted = false;
      sw = Stopwatch.StartNew();
   }

   public void UpdateVideowallLicense(CommonConfig config)
   {
      if (config == null) throw new ArgumentNullException("config");
      try
      {
         videowallLicenseRestricted = !config.Servers.Any(server => server.LicParams != null && server.LicParams.IsVideoWallDisabled);
      }
      catch (Exception ex)
      {
         // On failure the exception is logged and the previous flag value is kept.
         ErrorReporter.GetLogger("VideowallLicenseProtector").LogException(ex, "Ошибка при попытке обновить лицензию на видеостену");
      }
   }

   public bool CheckVideowallLicense() 
   {
      if (sw.ElapsedMilliseconds < ProtectionInterval) return true;
      if (!videowallLicenseRestricted)
      {
         if (!connectionSettings.GetWholeConfig().CheckSupportVideowalls())
         {
            ConfigStorageLoggers.ConfigStorageLogger.LogError("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
         }
         else
         {
            ConfigStorageLoggers.ConfigStorageServerLogger.LogDebug("UnlicensedVideowallUsage. Не лицензированное использование видеостены.");
         }
      }
      return videowallLicenseRestricted;
   }
}
