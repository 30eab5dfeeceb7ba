/*
 * Checks the server's licence against one of two hardware key types and loads the licence
 * parameters for `ServerHost`. `LoadLicense` runs the system flag check, then `VerifyHardware`,
 * and only then reads the licence parameters and checks device, edition and time limits.
 * `VerifyHardware` picks the Guardant path when `HasValidLicense()` is true and the HASP path
 * otherwise, and the same test later picks the data offsets and the write target. On first start,
 * two timestamped blocks are read from licence data, written back to the key and kept in static
 * fields of `InfoChannelRequestProcessor`.
 */
using System;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using System.IO;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost
{
  /// <summary>
  /// Returns false at the first failed check, after writing to the console and the log and
  /// reporting a specific server problem. On success it leaves either `guardantHandle` or
  /// `haspDevice` set up for the later key writes in `LoadLicense`.
  /// </summary>
  private bool VerifyHardware()
  {
    try
    {
      // Any exception from shutting down the licence service counts as a class mismatch and stops
      // validation.
      ShutdownLicenseService();
    }
    catch (System.Exception)
    {
      WriteConsoleLine(Module.z<string>(2174748821u));
      WriteToLog(this, Module.ac<string>(792170050u));
      ReportServerProblem(Gardalor.ServerProblems.License_SoftClassMismatch);
      return false;
    }

    if (!IsLicenseFinalized())
    {
      WriteConsoleLine(Module.aa<string>(2970658740u));
      WriteToLog(this, Module.z<string>(1908035562u));
      ReportServerProblem(Gardalor.ServerProblems.License_NotEncryptionServer);
      return false;
    }
    if (HasValidLicense())
    {
      // A zero flag value means no usable Guardant key, so the handle is never started.
      var fsn = GetGuardantFlags();
      if (fsn == 0)
      {
        WriteConsoleLine(Module.ac<string>(2535280259u));
        WriteToLog(this, Module.y<string>(4154844358u));
        ReportServerProblem(Gardalor.ServerProblems.License_SoftClassMismatch);
        return false;
      }
      logger.LogInfo(String.Format(Module.ab<string>(141231239u), fsn.ToString(Module.z<string>(899932235u))));

      var cStarted = DongleValidator.BasicStart(fsn, ref this.guardantHandle);
      if (cStarted)
      {
        // `isRegistered` is set as soon as `BasicStart` succeeds, so it stays true even if
        // `LockKeyChannel` then fails and this method returns false.
        this.isRegistered = true;
        cStarted          = DongleValidator.LockKeyChannel(this.guardantHandle);
      }
      if (!cStarted)
      {
        System.Console.WriteLine(Module.ab<string>(963372031u));
        ErrorLogWriter.OnCriticalError(this, Module.aa<string>(3593801961u));
        ReportServerProblem(Gardalor.ServerProblems.License_KeyNotPresent);
        return false;
      }
    }
    else
    {
      // Waits up to about 30 seconds for the key daemon, but carries on even if it never reports
      // Running.
      EnsureDaemonRunning();
      var hapsResoureKeyCode = HaspValidator.GetActiveKeyCode();
      // A key number of zero is taken to mean that no HASP key is attached.
      if (hapsResoureKeyCode.KeyNumber == 0)
      {
        System.Console.WriteLine(Module.z<string>(2941094515u));
        ErrorLogWriter.OnCriticalError(this, Module.aa<string>(3710627793u));
        ReportServerProblem(Gardalor.ServerProblems.License_HaspNotPresent);
        return false;
      }

      this.logger.LogInfo(String.Format(Module.ab<string>(3344706959u), hapsResoureKeyCode.KeyNumber, hapsResoureKeyCode.SecurityFlag));

      var activeKeyNumber = HaspValidator.GetActiveKeyNumber();
      this.logger.LogInfo(String.Format(Module.ab<string>(1105091643u), activeKeyNumber));

      // The key reported as active must be the same key whose code was just read; a mismatch is
      // reported as busy flash memory.
      if (activeKeyNumber != hapsResoureKeyCode.KeyNumber)
      {
        System.Console.WriteLine(Module.z<string>(2262093512u));
        ErrorLogWriter.OnCriticalError(this, Module.ab<string>(2111495771u));
        ReportServerProblem(Gardalor.ServerProblems.License_FlashMemoryOfHaspBusy);
        return false;
      }

      this.haspDevice = HaspValidator.CreateSession();
      if (this.haspDevice == null)
      {
        System.Console.WriteLine(Module.ac<string>(746884680u));
        ErrorLogWriter.OnCriticalError(this, Module.ac<string>(3083874693u));
        ReportServerProblem(Gardalor.ServerProblems.License_CannotGetCapabilities);
        return false;
      }


      // The licence data is written to the key and the licence file only on first start, and only
      // on the HASP path.
      if (this.isFirstStart)
      {
        this.SaveLicenseData((ulong)hapsResoureKeyCode.KeyNumber);
      }
    }
    return true;
  }
  /// <summary>
  /// Any exception in the steps below, including stream reads past the end of the licence data, is
  /// logged and turns into a false result rather than propagating.
  /// </summary>
  private bool LoadLicense()
  {
    try
    {
      if (!CheckSystemFlag())
      {
        return false;
      }

      if (!this.VerifyHardware())
      {
        return false;
      }

      var channelsList = this.ReadFrameIndexes();

      /// достаём лицензионные параметры
      this.LicenseParameters = CreateLicParams(channelsList);
      WriteToLog(this, GetLicLogString(this.LicenseParameters));

      if (!this.TestIPDevicesLicense())
      {
        WriteConsoleLine(Module.aa<string>(987420969u));
        WriteToLog(this, Module.aa<string>(2426405315u));
        ReportServerProblem(Gardalor.ServerProblems.License_IPDevicesLicenseTestFail);
        return false;
      }

      if (!this.CheckEdition())
      {
        WriteConsoleLine(Module.ab<string>(2565527497u));
        WriteToLog(this, Module.ab<string>(1707956802u));
        ReportServerProblem(Gardalor.ServerProblems.License_EditionDoesNotMatch);
        return false;
      }

      // A licence with no time limit never expires here; a limit is compared with local
      // `DateTime.Now`, not UTC.
      var v = GetTimeLimit(LicenseParameters);
      if (v.HasValue && v.Value < DateTime.Now)
      {
        WriteConsoleLine(FormatText(Module.ab<string>(1211798958u), GetTimeLimitText(LicenseParameters)));
        WriteToLog(this, FormatText(Module.y<string>(851680978u), GetTimeLimitText(LicenseParameters)));
        ReportServerProblem((Gardalor.ServerProblems)ExpiredProblemCode);
        return false;
      }

      // Offsets into the licence data differ by key type: the Guardant layout uses a 4-byte header
      // and 432-byte sections, and the HASP layout uses 8 and 312.
      var logLength = HasValidLicense() ? 4 : 8;
      var mem1 = 40;
      var mem3 = HasValidLicense() ? 432 : 312;

      if (isFirstStart)
      {
        // достаём из файла дату времени последней успешной синхронизации
        var strVersion   = DecodeBase64(Module.y<string>(3149008948u));
        var bStrVersion  = new char[strVersion.Length];
        for (var i = 0; i < bStrVersion.Length; i++)
          bStrVersion[i] = (char) strVersion[i];

        var             InternalVersionHashString = CreateStringFromChars(bStrVersion);
        // The data comes from a file under the host identifier path, unless `licenseKeyBytes` is
        // already set, in which case those bytes replace it entirely.
        var bKey1 = GetStringBytes(CombinePath(GetHostIdentifier(), InternalVersionHashString));

        if (bKey1 == null)
          throw CreateException(Module.y<string>(1016839147u));
        if (this.licenseKeyBytes != null)
          bKey1= this.licenseKeyBytes;

        byte[] bData, bReservedProtectedBlock;
        DateTime lastSyncTime;
        using (var ms = new MemoryStream(bKey1))
        {
          using (var br = new BinaryReader(ms))
          {
            // This `ReadUInt32` has no effect on what follows, because the `Seek` below sets an
            // absolute position.
            if (HasValidLicense())
              br.ReadUInt32();
            if (this.licenseKeyBytes == null)
            {
              // Guardant: 4 + 432 = 436; HASP: 8 + 312 = 320. The 180-byte `bData` read then
              // advances the position, so the timestamp sits at 616 or 500.
              ms.Seek(logLength + mem3, SeekOrigin.Begin);
            }
            else
            {
              // With `licenseKeyBytes` set, the 180-byte skip is not performed, so the timestamp
              // is read at bytes 252–259 and the 244-byte block at 260–503.
              ms.Seek(252, SeekOrigin.Begin);
            }              
            bData = new byte[60 + 3 * mem1];
            if (this.licenseKeyBytes == null)
            {
              ms.Read(bData, 0, bData.Length);
            }
            // `BinaryReader` and `ms.Read` share one stream position, so the timestamp and the
            // block that follows are read back to back.
            lastSyncTime = DateTime.FromFileTimeUtc(br.ReadInt64());

            bReservedProtectedBlock = new byte[244];
            ms.Read(bReservedProtectedBlock, 0, bReservedProtectedBlock.Length);
          }
        }

        licenseDate = lastSyncTime;

        if (HasValidLicense())
        {// записываем в ключ текущее время "последней успешной синхронизации"
          // The first block and its timestamp go to slot 2 of whichever key type is in use. The
          // same values are also kept in `licenseDate` and `keyBytes`.
          DongleValidator.WriteDataToKey(this.guardantHandle, ToGrdAlgNum(2u), bReservedProtectedBlock, AddGrdAm(Guardant.GrdAM.CFB, Guardant.GrdAM.Decrypt),
            BitConverter.GetBytes(lastSyncTime.ToFileTimeUtc()));
        }
        else
        {// записываем в ключ текущее время "последней успешной синхронизации"
          HaspValidator.WriteFile(this.haspDevice, 2, bReservedProtectedBlock, lastSyncTime.ToFileTimeUtc());
        }
        keyBytes = bReservedProtectedBlock;

        // The second block is read from a file in the updates folder under the same derived name.
        // `licenseKeyBytes`, when set, overrides it as before.
        var bSectionHash = GetStringBytes(
            Path.Combine(AppPaths.GetUpdatesFolder(), InternalVersionHashString));
        if (bSectionHash == null)
        {
          throw new Exception(Module.y<string>(2138597037u));
        }
        if (this.licenseKeyBytes != null)
          bSectionHash = this.licenseKeyBytes;
        using (var ms = new MemoryStream(bSectionHash))
        {
          using (var br = new BinaryReader(ms))
          {
            if (HasValidLicense())
              br.ReadUInt32();
            if (this.licenseKeyBytes == null)
            {
              // Guardant: 4 + 864 = 868; HASP: 8 + 624 = 632. With `licenseKeyBytes` set, the
              // position is 504, directly after the first 244-byte block that ended at 503.
              ms.Seek(logLength + 2 * mem3, SeekOrigin.Begin);
            }
            else
            {
              ms.Seek(504, SeekOrigin.Begin);
            }              
            bData = new byte[60 + 3 * mem1];
            if (this.licenseKeyBytes == null)
            {
              ms.Read(bData, 0, bData.Length);
            }
            lastSyncTime = DateTime.FromFileTimeUtc(br.ReadInt64());

            bReservedProtectedBlock = new byte[244];
            ms.Read(bReservedProtectedBlock, 0, bReservedProtectedBlock.Length);
          }
        }

        // The second timestamp and block are published through static fields and written to slot 4
        // of the key.
        Gardalor.ClientServer.InfoChannelRequestProcessor.K2CLdt = lastSyncTime;

        if (HasValidLicense())
        {// записываем в ключ текущее время "последней успешной синхронизации"
          DongleValidator.WriteDataToKey(guardantHandle, ToGrdAlgNum(4u), bReservedProtectedBlock,
            AddGrdAm(Guardant.GrdAM.CFB, Guardant.GrdAM.Decrypt), BitConverter.GetBytes(lastSyncTime.ToFileTimeUtc()));
        }
        else
        {// записываем в ключ текущее время "последней успешной синхронизации"
          HaspValidator.WriteFile(haspDevice, 4, bReservedProtectedBlock, lastSyncTime.ToFileTimeUtc());
        }

        Gardalor.ClientServer.InfoChannelRequestProcessor.K2CScb = bReservedProtectedBlock;
      }
      return true;
    }
    catch (Exception ex)
    {
      ErrorLogger.LogError(ex, Module.z<string>(1700591927u));
      return false;
    }
  }

  private bool TestIPDevicesLicense()
  {
    // The checker receives the brand names of every device type the plugin registry reports, plus
    // the licensed product type and enabled state.
    var deviceTypesAvailable      = PluginFactory.GetDeviceRegistry().Capabilities.Values.Select(a => a.DevTypeBrandName).ToList();
    var testIpDevicesLicenseValue = new ProductLimitChecker(GetProductType(this.LicenseParameters), deviceTypesAvailable, IsProductEnabled());
    return testIpDevicesLicenseValue.IsProductAllowed();
  }

  private bool CheckEdition()
  {
    var prodId = GetProductEdition(this.LicenseParameters);
    // The TechnoPark edition passes without comparing names.
    if (prodId == Gardalor.Config.ProductEditions.TechnoPark)
      return true;

    var prodName = GetProductEditionText(prodId);
    var archiveDescriptor = GetLicenseStatusText(GetLicenseStatus());
    // Otherwise the edition's display text must equal the licence status text, ignoring case under
    // the invariant culture.
    return String.Compare(prodName, archiveDescriptor, StringComparison.InvariantCultureIgnoreCase) == 0;
  }

  private void EnsureDaemonRunning()
  {
    try
    {
      var daemonService = GetSessionInfo(this.daemonConnection);
      var name          = GetDisplayName(GetServiceSettings(this.daemonConnection));
      // Polls every 500 ms for at most 60 attempts. If the service is Running on the first check,
      // it returns at once. If it becomes Running later, it waits one extra 500 ms before
      // returning.
      for (var i = 0; i < 60; i++)
      {
        if (GetServiceStatus(daemonService, name) == ServiceControllerStatus.Running)
        {
          if (i != 0)
            Thread.Sleep(500);
          return;
        }
        Thread.Sleep(500);
      }
      // Timing out is only logged at debug level, and the caller continues without an error.
      LogDebugText(Module.ac<string>(3165947521u));
    }
    catch (Gardalor.PlatformDependent.Daemon.Exceptions.DaemonNotFoundException ex)
    {
      // Only `DaemonNotFoundException` is caught and logged here; other exceptions from the
      // service queries propagate to `VerifyHardware`.
      LogException(this, ex, Module.y<string>(1024282345u));
    }
  }
}
