/*
 * Base for a face recognition video analyst. Initialize finds the SDK folder through the registry,
 * asks the subclass for the SDK module, and builds a Firebird-backed record store, cache,
 * provider, index storage and index processor. ProcessFrame rebuilds the analyzer whenever the
 * frame size changes. Otherwise it detects faces and hands each one to the index processor, which
 * raises events through GenerateEvent. ProcessCommand routes commands to the command handler.
 * isInitialized, isDisposed and analyzer are shared by all of these and gate frame processing.
 */
using Gardalor.Analysis;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Settings;
using FaceRecognition.Server.Common;
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Gardalor;
using System.Runtime.CompilerServices;

/// <summary>
/// Subclasses supply the registry value name that holds the SDK path and the SDK-specific
/// recognition module.
/// </summary>
public abstract class FaceAnalyst : VideoAnalyst {
  /// <summary>
  /// These hold the size of the last frame seen and start at 0. The first frame after a successful
  /// Initialize therefore always counts as a size change, and that frame creates the analyzer.
  /// </summary>
  protected int FrameWidth;
  protected int FrameHeight;
  private bool isInitialized;
  private bool isDisposed;
  private IFaceIndexStorage faceIndexStorage;
  private IIndexSerializer indexSerializer;
  private IFaceAnalyzer analyzer;
  private IFaceRecognitionModule recognitionModule;
  private bool initializationFailed;
  /// <summary>
  /// Created with the instance, so Initialize can configure it and shut it down even when setup
  /// fails.
  /// </summary>
  private readonly IFaceCommandHandler commandHandler = new FaceCommandService();
  private FaceDatabaseFirebirdStorage databaseStorage;
  private CacheUpdater cacheUpdater;
  private FaceDatabaseProvider databaseProvider;
  private FaceRecordCache recordCache;
  private LicenseMonitor licenseMonitor;
  private FaceIndexProcessor indexProcessor;

  protected abstract string GetRegistryValueName();
  protected abstract IFaceRecognitionModule CreateSdkAnalyst();

  [SpecialName]
  public VAPixelFormat GetPixelFormat() =>
    isInitialized && analyzer != null ?
    analyzer.GetPixelFormat() : VAPixelFormat.Grayscale;

  public override PluginSettings ShowSettings(Guid videoSourseId, ISettingsHost host, PluginSettings settings) =>
    settings;

  public override object GetAdditionalInfo() {
    LogManager.LogDebug("Запрошена дополнительная информация о модуля распознавания лиц.");
    return new object();
  }

  public override void Initialize(
      Guid videoSourseId,
      IPluginAnalystToolSet analystToolSet,
      PluginEnvironment environment) {
    try {
      // The bitness check only logs and does not stop initialization.
      if (!Environment.Is64BitProcess) {
        LogManager.LogError("Модуль распознавания лиц запущен не на x64, что может привести к проблемам.");
      }

      LogManager.LogDebug("Начинаем инициализацию модуля распознавания лиц.");
      PluginSettings pluginSettings = environment.pluginSettings;
      // Settings that are missing or of another type fall back to default instances.
      FaceSettings settings = new FaceSettings {
        ChannelSettings = pluginSettings.channelSpecificSettings as FaceRecognition.Settings.ChannelSettings ?? new FaceRecognition.Settings.ChannelSettings(),
        GeneralSettings = pluginSettings.generalSettings as GeneralSettings ?? new GeneralSettings()
      };

      try {
        string path = GetSdkPath();
        LogManager.LogInfo("SDK Path: " + path);
        recognitionModule = CreateSdkAnalyst();
        recognitionModule.Configure(path, settings);
        indexSerializer = recognitionModule.GetIndexSerializer();
        // The database file lives under the SDK folder. The same path is also passed to the index
        // cache lookup below.
        string str = Path.Combine(path, @"database\FRDatabase2.fdb");
        FirebirdConnectionSettings databaseSettings = new FirebirdConnectionSettings(str);
        GeneralSettings generalSettings = settings.GeneralSettings;
        // In dedicated mode the connection goes to a remote server with credentials instead of
        // using the local file path as given.
        if (generalSettings.IsDedicated) {
          databaseSettings.ServerHost = generalSettings.IpAddress;
          databaseSettings.ServerPort = generalSettings.Port;
          databaseSettings.UserName = generalSettings.User;
          databaseSettings.Password = generalSettings.Password;
          databaseSettings.UseOriginalPath = false;
        }
        databaseStorage = new FaceDatabaseFirebirdStorage(databaseSettings, commandHandler);
        recordCache = new FaceRecordCache();
        databaseProvider = new FaceDatabaseProvider(recordCache,
          databaseStorage);
        // This async void call is not awaited and returns at its first delay. The monitor starts
        // about 5000 ms later, by which time the provider and cache it updates already exist.
        StartLicenseMonitoring(videoSourseId);
        cacheUpdater = new CacheUpdater(recordCache, databaseStorage);
        cacheUpdater.StartRefreshing(20000);
        // A timeout here is only logged, and initialization continues anyway.
        bool flag = cacheUpdater.WaitUntilLoaded(60000);
        if (!flag) {
          LogManager.LogError("Не удалось дождаться инициализации обновления кэша...");
        }
        faceIndexStorage =
          FaceIndexCache.Instance.GetOrLoadIndex(str,
            recognitionModule, databaseProvider);
        indexProcessor = new FaceIndexProcessor(faceIndexStorage,
          indexSerializer, databaseProvider, settings);
        indexProcessor.EventFired += GenerateEvent;
        isInitialized = true;
        LogManager.LogDebug("Модуль распознавания лиц инициализирован.");
      }
      catch (Exception ex) {
        LogManager.LogException(ex, "Не удалось инициализировать модуль. Ошибка лицензирования. Проверьте лицензию и правильность установки SDK распознавания лиц.");
        initializationFailed = true;
      }
      finally {
        // The handler is initialized on success and on failure. After an early failure some
        // arguments are still null. On failure it is shut down right away.
        commandHandler.Initialize(settings.ChannelSettings, indexSerializer, faceIndexStorage, GenerateEvent, databaseProvider,
          analystToolSet?.ArchiveEventsReader, recognitionModule, videoSourseId);
        if (initializationFailed) {
          commandHandler.Shutdown();
        }
      }
    }
    catch (OutOfMemoryException) {
      throw;
    }
    catch (Exception ex2) {
      LogManager.LogException(ex2, "Произошла ошибка в процессе инициализации модуля распознавания лиц");
    }
  }

  private async void StartLicenseMonitoring(Guid videoSourceId)
  {
    await Task.Delay(5000);
    // An analyst disposed during the delay starts no monitor (nothing would stop it).
    if (isDisposed) return;
    licenseMonitor = new LicenseMonitor(videoSourceId);
    licenseMonitor.LicenseCountChanged += OnLicenseCountChanged;
    await licenseMonitor.StartMonitoring();
  }
  /// <summary>
  /// The licensed count becomes the provider's batch size. It caps the cache only when the module
  /// reports a limited record count.
  /// </summary>
  private void OnLicenseCountChanged(int count) {
    databaseProvider.BatchSize = count;
    if (recognitionModule.IsRecordCountLimited) {
      recordCache.MaxRecordCount = count;
    }
  }
  private void AdjustImageSize() {
    try {
      LogManager.LogDebug("Начинаем подстройку анализатора под изменившееся разрешение видеопотока");
      // The old analyzer is disposed before new limits are set. A null result leaves analyzer
      // null, and ProcessFrame then skips detection.
      analyzer?.Dispose();
      recognitionModule.SetLimits(FrameWidth,
        FrameHeight);
      analyzer = recognitionModule.GetAnalyzer();
      if (analyzer == null) {
        commandHandler.Shutdown();
      }
      LogManager.LogDebug("Подстройка анализатора завершена");
    }
    catch (Exception ex) {
      commandHandler.Shutdown();
      LogManager.LogException(ex, "AdjastImageSize");
    }
  }

  public override void ProcessFrame(ImageData img, MotionMap mmap, BackgroundImage bg) {
    try {
      // For example, a 1920x1080 frame after 1280x720 frames triggers AdjustImageSize, and that
      // frame itself is not analysed.
      bool sizeChanged = FrameWidth != img.Size.Width || FrameHeight != img.Size.Height;
      if (isInitialized && sizeChanged) {
        LogManager.LogDebug("Размер видеопотока изменился: " + string.Format("был {0}x{1}, ", FrameWidth, FrameHeight) + string.Format("стал {0}x{1}", img.Size.Width, img.Size.Height));
        FrameWidth = img.Size.Width;
        FrameHeight = img.Size.Height;
        AdjustImageSize();
      }
      else {
        if (mmap == null || !isInitialized || isDisposed || analyzer == null)
          return;
        DateTime timestamp = img.Timestamp;
        int width = img.Size.Width;
        int height = img.Size.Height;
        byte[] data = img.Data;
        // Recent detections are cleaned up before each frame's faces are processed.
        indexProcessor.CleanupRecentDetections();
        foreach (TrackedFace face in analyzer.DetectFaces(timestamp, data, width, height, img.Stride))
        {
          indexProcessor.ProcessFaceIndex(face);
        }
      }
    }
    catch (Exception ex) {
      LogManager.LogException(ex, "Ошибка при попытке обработать кадр");
    }
  }

  public override object ProcessCommand(object commandObject) {
    FaceCommand command = commandObject as FaceCommand;
    if (command == null)
      return null;

    // The handler runs on the thread pool while this call blocks for up to 60000 ms. On timeout
    // the exception is thrown, but the task is not cancelled.
    Task<FaceCommandResult> task = Task.Run(async () =>
    {
      return await commandHandler.ExecuteAsync(command, analyzer);
    });
    if (!task.Wait(60_000)) {
      throw new TimeoutException("Face->ProcessCommand");
    }
    return task.Result;
  }
  private string GetSdkPath()
  {
    // The fallback is a folder under Program Files. The registry view matches the process bitness.
    string systemWidePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"MacroscopFace\");
    var serverRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
    using(var regKey = serverRegistry.OpenSubKey(@"SOFTWARE\Macroscop\MacroscopFace\", false))
    {
      if (regKey == null)
      {
        return systemWidePath;
      }
      var key = GetRegistryValueName();
      // If the subclass's value name is absent, the Program Files default is returned.
      return (string)regKey.GetValue(key, systemWidePath);
    }
  }
  public override void Dispose() {
    try {
      // A second call does nothing. The flag also stops ProcessFrame and a pending license monitor
      // start.
      if (isDisposed)
        return;
      isDisposed = true;
      faceIndexStorage = null;
      licenseMonitor?.Dispose();
      cacheUpdater?.Dispose();
      analyzer?.Dispose();
      indexSerializer = null;
      indexProcessor?.Dispose();
      recognitionModule?.Dispose();
      GC.Collect();
      GC.SuppressFinalize(this);
    }
    catch (Exception ex) {
      LogManager.LogException(ex, string.Empty);
    }
  }
}
