/*
 * Tracks and drives the server's self-update: it reports whether a compatible update package has
 * been downloaded, runs an external batch script to apply it, or runs the previous installation's
 * script to roll back. Package and rollback versions are read from metadata.xml files on disk.
 * They are accepted only when the package's server type equals the one computed for the running
 * server. The previous installation is found among backup folders named with four
 * underscore-separated parts: the newest folder by leading segment is taken, and the folder whose
 * leading number is one lower is used. State and last error are fields guarded by one lock, and
 * GetServerUpdateInfo recomputes them from disk before returning a snapshot.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Server;
using Gardalor.ServerUpdate;
using UPnP.Common.PlatformServices;

public partial class ServerUpdateService : Gardalor.IService, FrameChannelKey, IUpdateInfoSource, ServerUpdateController
{
    private readonly IInstallationTypeProvider installationTypeProvider;
    /// <summary>
    /// Supplies the running server's id, name, version and license parameters through
    /// CreateServerInfo, which is called afresh on every query.
    /// </summary>
    private readonly ServerInfoProvider channelStateTracker;
    /// <summary>
    /// Empty when the update folder has no single metadata.xml or the package is incompatible;
    /// re-read from disk on each GetServerUpdateInfo call.
    /// </summary>
    private string latestDownloadedServerVersion;
    private ServerUpdateStates updateState;
    /// <summary>
    /// Stays null until the first GetServerUpdateInfo call, so early status logs show it blank.
    /// </summary>
    private string revertServerVersion;
    private const string SafeServerUpdateArgument = "-safeserverupdate";
    private const string ServerRevertArgument = "-serverrevert";
    private readonly IMcLogger logger;
    private ServerUpdateErrors updateError;
    private readonly string updateDirectory;
    /// <summary>
    /// Guards updateState, updateError and both version fields; every read or write of them goes
    /// through this lock.
    /// </summary>
    private readonly object syncRoot = new object();

    public ServerUpdateService(ISingleServerConfigReader serverConfigReader, ServerStatusService serverStatusService,
      IpDevicePackInfo ipDevicePackInfo, DaemonConnectionInfo platformServicesProvider, IInstallationTypeProvider installationTypeReader,
      IServerReserving serverReserving)
    {
      // The random Guid gives each instance its own logger name.
      logger = ErrorLogger.GetLogger($"{nameof(ServerUpdateService)}_TempUpdateId_{Guid.NewGuid()}");
      installationTypeProvider = installationTypeReader;
      var serverProvider = new ServerInfoFiller(serverConfigReader, serverStatusService, ipDevicePackInfo, platformServicesProvider, serverReserving);
      channelStateTracker = new ServerInfoProvider(serverProvider);
      updateDirectory = Path.Combine(AppPaths.GetInstallFolder(), "ServerUpdate");
      // Reading the package version calls GetServerType, which uses installationTypeProvider and
      // channelStateTracker, so those and updateDirectory must be assigned before this line.
      latestDownloadedServerVersion = GetDownloadedVersion();

      // Initial state only says whether a compatible package exists; GetServerUpdateInfo later
      // corrects it against the running version.
      updateState = string.IsNullOrEmpty(latestDownloadedServerVersion) ? ServerUpdateStates.ServerIsUpToDate : ServerUpdateStates.UpdatePackageAvailable;
      // An error code left on disk by an earlier script run is picked up once here, because
      // ReadUpdateError deletes the file.
      updateError = ReadUpdateError();
      ReportStatus("Constructed");
    }

    /// <summary>
    /// Copies the fields under the lock and logs outside it, so slow logging never blocks other
    /// callers.
    /// </summary>
    public void ReportStatus(string stage)
    {
      string downloaded;
      string revert;
      ServerUpdateErrors error;
      ServerUpdateStates state;
      lock (syncRoot)
      {
        downloaded = latestDownloadedServerVersion;
        revert = revertServerVersion;
        state = updateState;
        error = updateError;
      }

      logger.LogInfo($"{stage}.State {state}{Environment.NewLine}LatestDownloadedServerVersion {downloaded}{Environment.NewLine}revertServerVersion {revert}{Environment.NewLine}serverError {error}");
    }

    public ServerUpdateStates GetUpdateState()
    {
      lock (syncRoot)
      {
        return updateState;
      }
    }

    public string GetUpdateDirectory() => updateDirectory;

    /// <summary>
    /// Setting any state clears the last error, so a new download or update attempt starts without
    /// a stale failure.
    /// </summary>
    public void SetUpdateState(ServerUpdateStates state)
    {
      lock (syncRoot)
      {
        updateState = state;
        updateError = ServerUpdateErrors.NoError;
      }
    }

    public void ApplyUpdate()
    {
      try
      {
        // The Updating state is published and logged before the long lock below, so a status log
        // written before the script starts shows the attempt.
        lock (syncRoot)
        {
          updateState = ServerUpdateStates.Updating;
          updateError = ServerUpdateErrors.NoError;
        }
        ReportStatus("SafeUpdate.Begin");
        // The lock is held while the script runs and WaitForExit blocks, so every other locked
        // accessor waits until the script ends.
        lock (syncRoot)
        {
          string scriptPath = Path.Combine(updateDirectory, string.Format("backupserverupdate{0}.bat", ProcessNames.ServerProcessName));
          if (!File.Exists(scriptPath)) {
            logger.LogError("Safe servers update not supported! Scripts not found");
            throw new FileNotFoundException(scriptPath);
          }
          Process process = null;
          try {
            process =
              Process .Start(scriptPath , "-safeserverupdate");
            if (process == null) {
              // The UpdateException thrown here is wrapped by the catch just below and then again
              // by the outer handler, which keeps this error.
              updateError = ServerUpdateErrors.UpdaterNotStarted;
              throw new UpdateException("Safe servers update not supported! Updater not started");
            }

            process . WaitForExit();
          }
          catch(Exception e) {
            // The process is disposed here only on failure; on success the using block below owns
            // it.
            process?.Dispose();
            logger.LogError("Safe servers update not supported! Fail while run script");
            throw new UpdateException("Safe servers update runned with error" , e);
          }

          // Exit code 0 maps to NoError and any failure code to a specific error; the state is
          // left as Updating for GetServerUpdateInfo to resolve.
          using (process)
            updateError = MapExitCode(process .ExitCode);
        }
      }
      catch (FileNotFoundException ex)
      {
        // The missing-script exception is rethrown unchanged after recording UpdaterNotStarted;
        // failures inside the inner try arrive already wrapped and go to the general handler.
        lock (syncRoot) updateError = ServerUpdateErrors.UpdaterNotStarted;
        logger.LogException(ex, "SafeUpdate.Error.FileNotFound");
        throw;
      }
      catch (Exception ex)
      {
        lock (syncRoot)
        {
          if (updateError == ServerUpdateErrors.NoError)
            updateError = ServerUpdateErrors.Other;
        }
        logger.LogException(ex, "SafeUpdate.Error");
        throw new UpdateException("SafeUpdate run failed", ex);
      }
      finally
      {
        ReportStatus("SafeUpdate.End");
      }
    }

    public void RevertUpdate()
    {
      try
      {
        // With no previous installation folder the method returns at once without changing state,
        // but the finally block still logs the end stage.
        var previousDirectory = GetPreviousServerDirectory();
        if (string.IsNullOrWhiteSpace(previousDirectory))
          return;
        lock (syncRoot)
        {
          updateState = ServerUpdateStates.Reverting;
          updateError = ServerUpdateErrors.NoError;
        }
        ReportStatus("SafeRevert.Begin");
        lock (syncRoot)
        {
          // The script is taken from the previous installation's folder, not from the update
          // folder that ApplyUpdate uses.
          var scriptPath = Path.Combine(previousDirectory, string.Format("backupserverupdate{0}.bat", ProcessNames.ServerProcessName));
          if (!File.Exists(scriptPath))
            throw new FileNotFoundException(scriptPath);
          using (var process = Process.Start(scriptPath, "-serverrevert"))
          {
            if (process == null)
            {
              // Unlike ApplyUpdate, a process that fails to start only records the error and
              // returns without throwing.
              updateError = ServerUpdateErrors.UpdaterNotStarted;
              return;
            }
            process.WaitForExit();
            updateError = MapExitCode(process.ExitCode);
          }
        }
      }
      catch (FileNotFoundException ex)
      {
        lock (syncRoot) updateError = ServerUpdateErrors.UpdaterNotStarted;
        logger.LogException(ex, "SafeRevert.Error.FileNotFound");
        throw;
      }
      catch (Exception ex)
      {
        // Any other failure overwrites the error with Other, even one already recorded.
        lock (syncRoot) updateError = ServerUpdateErrors.Other;
        logger.LogException(ex, "SafeRevert.Error");
        throw new UpdateException("SafeRevert run failed", ex);
      }
      finally
      {
        ReportStatus("SafeRevert.End");
      }
    }

    private ServerUpdateErrors ReadUpdateError()
    {
      string path = Path.Combine(AppPaths.GetUpdatesFolder(), "updateError.txt");
      if (File.Exists(path))
      {
        // A file whose content is not an integer makes int.Parse throw before the delete, so the
        // exception leaves the constructor and the file stays.
        int exitCode = int.Parse( File.ReadAllText(path));
        File.Delete(path);
        return MapExitCode(exitCode);
      }
      return ServerUpdateErrors.NoError;
    }

    public ServerUpdateInfo GetServerUpdateInfo()
    {
      try
      {
        var inf = channelStateTracker .CreateServerInfo();
        lock (syncRoot)
        {
          // Both versions are re-read from disk on every call, so packages added or removed since
          // construction are noticed.
          latestDownloadedServerVersion = GetDownloadedVersion();
          revertServerVersion = GetRevertVersion();
          // A rollback target equal to the running version (case-insensitive) is dropped, which
          // also makes IsRevertPossible false.
          if (revertServerVersion.Equals(inf .ServerVersion, StringComparison.InvariantCultureIgnoreCase))
            revertServerVersion = string.Empty;
          // Unless a download is in progress, a missing package or one whose version ordinally
          // equals the running version resets the state; e.g. running "5.2" with package "5.2"
          // gives ServerIsUpToDate.
          if (updateState != ServerUpdateStates.Downloading && (string.IsNullOrWhiteSpace(latestDownloadedServerVersion) ||
              string.CompareOrdinal(inf .ServerVersion, latestDownloadedServerVersion) == 0))
            updateState = ServerUpdateStates.ServerIsUpToDate ;
          // A failed update or revert falls back to UpdatePackageAvailable so it can be retried,
          // while the error stays reported.
          if (updateError != ServerUpdateErrors.NoError &&
              (updateState == ServerUpdateStates.Reverting ||
               updateState == ServerUpdateStates.Updating))
            updateState = ServerUpdateStates.UpdatePackageAvailable;
          var serverUpdateInfo = new ServerUpdateInfo();
          serverUpdateInfo.ServerId = inf .ServerId;
          serverUpdateInfo.ServerName = inf .ServerName;
          serverUpdateInfo .ServerVersion = inf .ServerVersion;
          serverUpdateInfo.ServerType = GetServerType();
          serverUpdateInfo.ServerUpdateState = updateState;
          serverUpdateInfo.DownloadedUpdateVersion = latestDownloadedServerVersion;
          serverUpdateInfo.RevertVersion = revertServerVersion;
          serverUpdateInfo.IsRevertPossible = !string.IsNullOrEmpty(revertServerVersion);
          serverUpdateInfo.Error = updateError;
          string infoJson = JsonHelper.Serialize(serverUpdateInfo);
          logger.LogInfo(string.Format("GetServerUpdateInfo.Info\r\n{0}", infoJson));
          return serverUpdateInfo;
        }
      }
      catch (Exception ex)
      {
        logger.LogException(ex, "GetServerUpdateInfo.Error");
        throw new UpdateException("GetServerUpdateInfo failed", ex);
      }
      finally
      {
        ReportStatus("GetServerUpdateInfo.End");
      }
    }

    /// <summary>
    /// Each explicit interface member below forwards to the matching public method, so all callers
    /// share the same lock and state.
    /// </summary>
    ServerUpdateInfo FrameChannelKey.GetServerUpdateInfo() => GetServerUpdateInfo();

    ServerUpdateInfo IUpdateInfoSource.GetServerUpdateInfo() => GetServerUpdateInfo();

    ServerUpdateStates ServerUpdateController.GetState() => GetUpdateState();

    void ServerUpdateController.SetState(ServerUpdateStates state) => SetUpdateState(state);

    string ServerUpdateController.GetUpdatePacketDirectoryPath() => GetUpdateDirectory();

    ServerUpdateInfo ServerUpdateController.GetServerUpdateInfo() => GetServerUpdateInfo();

    void ServerUpdateController.RunRevert() => RevertUpdate();

    void ServerUpdateController.RunUpdate() => ApplyUpdate();

    /// <summary>
    /// Builds the type that packages must match: edition is Nvr only for StorageFixedPriceEdition,
    /// OS is Windows or else Linux, and platform follows the bitness of this process.
    /// </summary>
    private ServerType GetServerType()
    {
      try
      {
        var productEditions = LicenseCheckHelper.DetermineProductEdition(channelStateTracker.CreateServerInfo().LicenseParameters);
        var serverType = new ServerType();
        serverType.InstallationType = installationTypeProvider.GetInstallationType();
        serverType.OsType = Environment.OSVersion.IsWindows() ? OSType.Windows : OSType.Linux;
        serverType.ServerEdition = productEditions == ProductEditions.StorageFixedPriceEdition ? ServerEditions.Nvr : ServerEditions.Normal;
        serverType.IsNvrMode = CommandLineArgs.Create().NvrFlag;
        serverType.Platform = Environment.Is64BitProcess ? Platforms.X64 : Platforms.X32;
        return serverType;
      }
      catch (Exception ex)
      {
        // Any failure, including in the license or installation-type lookups, surfaces as
        // UpdateException.
        throw new UpdateException("Getting server type failed", ex);
      }
    }

    private string GetDownloadedVersion() => ReadPackageVersion(updateDirectory);

    private string GetRevertVersion()
    {
      var previousDirectory = GetPreviousServerDirectory();
      if (string.IsNullOrWhiteSpace(previousDirectory))
        return string.Empty;
      else
        return ReadPackageVersion(previousDirectory);
    }

    /// <summary>
    /// E.g. a newest server folder "12_a_b_c" leads to a search for the folder with leading number
    /// 11; any exception, such as a non-numeric prefix, yields an empty string.
    /// </summary>
    private string GetPreviousServerDirectory()
    {
      try
      {
        var currentDirectory = GetCurrentServerDirectory();
        if (string.IsNullOrWhiteSpace(currentDirectory))
          return string.Empty;
        int previousVersion = GetDirectoryVersion(currentDirectory) - 1;
        // FindServerDirectory can return null here, which callers treat like an empty result via
        // IsNullOrWhiteSpace.
        return FindServerDirectory(previousVersion);
      }
      catch (Exception)
      {
      }
      return string.Empty;
    }

    private string ReadPackageVersion(string directory)
    {
      if (!Directory.Exists(directory))
        return string.Empty;
      var files = new DirectoryInfo(directory).GetFiles("metadata.xml");
      // Zero matches or more than one match both count as having no package.
      if (files.Length != 1)
        return string.Empty;
      var metadata = UpdatePackageMetadata.CreateFromXmlString(File.ReadAllText(files[0].FullName));
      // Comparing with GetServerType means every version read re-queries the running server's info
      // and license.
      if (!IsPackageCompatible(metadata))
      {
        logger.LogInfo("Versions of package and server incompatible");
        return string.Empty;
      }
      return metadata.Version;
    }

    private bool IsPackageCompatible(UpdatePackageMetadata metadata)
    {
      var type = GetServerType();
      var serverType = metadata.ServerType;
      return type.Equals(serverType);
    }

    /// <summary>
    /// Codes 0, 1, 4, 5, 8, 9 and 10 map to distinct errors; every other value, including negative
    /// ones, maps to Other.
    /// </summary>
    private ServerUpdateErrors MapExitCode(int exitCode)
    {
      switch (exitCode)
      {
        case 0:
          return ServerUpdateErrors.NoError;
        case 1:
          return ServerUpdateErrors.Other;
        case 4:
          return ServerUpdateErrors.Backup;
        case 5:
          return ServerUpdateErrors.Replace;
        case 8:
          return ServerUpdateErrors.SetData;
        case 9:
          return ServerUpdateErrors.RemoveTemporaryFolder;
        case 10:
          return ServerUpdateErrors.DefineCurrentVersionFolder;
        default:
          return ServerUpdateErrors.Other;
      }
    }

    /// <summary>
    /// Returns null when the backup folder has no subfolder whose name has four
    /// underscore-separated parts.
    /// </summary>
    private string GetCurrentServerDirectory()
    {
      var baseServersFolder = AppPaths.GetBackupFolder();
      var strArray = Directory.GetDirectories(baseServersFolder);
      // Seeds the search with the first matching folder, so the loop below only needs to find
      // newer ones.
      var current = strArray.FirstOrDefault(IsServerDirectory);
      if (string.IsNullOrWhiteSpace(current))
        return null;
      foreach (var directory in strArray)
      {
        // Folders are compared by their leading segment, using IsNewerDirectory.
        if (IsServerDirectory(directory) && IsNewerDirectory(directory, current))
          current = directory;
      }
      return Path.Combine(baseServersFolder, current);
    }

    private bool IsServerDirectory(string directory)
    {
      var fileName = Path.GetFileName(directory);
      if (string.IsNullOrWhiteSpace(fileName))
        return false;
      // E.g. "12_a_b_c" splits into four parts and qualifies, while "12_a_b" or "12_a_b_c_d" do
      // not.
      return fileName.Split('_').Length == 4;
    }

    private int GetDirectoryVersion(string directory)
    {
      var fileName = Path.GetFileName(directory);
      if (string.IsNullOrWhiteSpace(fileName))
        throw new Exception("serverDirName == null");
      var nameParts = fileName.Split('_');
      if (nameParts.Length < 1)
        throw new Exception("serverDirNameArray.Length < 1");
      int version;
      // Only the first segment is parsed; a non-numeric one throws, which
      // GetPreviousServerDirectory turns into an empty result.
      if (!int.TryParse(nameParts.First(), out version))
        throw new Exception("!Int32.TryParse( serverDirNameArray.First(), out version )");
      return version;
    }

    private string FindServerDirectory(int target)
    {
      // Returns the first qualifying folder in enumeration order whose leading number equals
      // target, or null when none matches.
      string[] directories = Directory.GetDirectories(AppPaths.GetBackupFolder());
      string firstDirectory = directories.FirstOrDefault();
      if (string.IsNullOrWhiteSpace(firstDirectory))
        return null;
      foreach (string directory in directories)
      {
        // GetDirectoryVersion throws on a qualifying folder with a non-numeric prefix, ending the
        // search with an exception.
        if (IsServerDirectory(directory) && GetDirectoryVersion(directory) == target )
          return directory;
      }
      return null;
    }

    private bool IsNewerDirectory(string candidate, string current)
    {
      string candidateName = Path.GetFileName(candidate);
      string currentName = Path.GetFileName(current);
      if (string.IsNullOrWhiteSpace(candidateName) || string.IsNullOrWhiteSpace(currentName))
        return false;
      string candidatePrefix = candidateName.Split('_').First();
      string currentPrefix = currentName.Split('_').First();
      int candidateNumber, currentNumber;
      // Numeric prefixes compare by value, so "10" beats "9" even though ordinal text order would
      // put "9" after "10".
      if (int.TryParse(candidatePrefix, out candidateNumber) && int.TryParse(currentPrefix, out currentNumber))
        return candidateNumber > currentNumber;
      // Non-numeric leading segments are compared ordinally and case-insensitively.
      return string.Compare(candidatePrefix, currentPrefix, StringComparison.OrdinalIgnoreCase) > 0;
    }
}
