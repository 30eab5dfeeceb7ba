/*
 * Video analytics plugin that takes grayscale frames from the host and runs plate recognition on
 * them on a background thread. Initialize loads channel settings and starts the worker thread.
 * ProcessFrame only puts frames into _frameQueue. The worker takes frames from the queue only when
 * analysis is enabled, passes each one through RecognizeFrame, and hands every detection to
 * PlateRecognizer.TrackPlateEvent. _isStopping is the shared signal that ends the worker loop:
 * Stop sets it, waits for the thread and then drops the queue, so Initialize must run before
 * frames arrive and Stop must run last. Other members build a settings snapshot for the settings
 * windows and serialize ChannelSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Settings;
using CommonTools.DataQueue;
using PlateRecognition;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Server.Calvara;

[Guid("b102c212-4e53-3ba0-83a3-e761274bcba9")]
[PluginHasSettings]
[PluginGUILocalizedName("AutoVPRSPlugin.CalvaraFullPluginName")]
internal class PlateAnalystPlugin : PluginAnalystBase
{
    /// <summary>
    /// Hand-off buffer between ProcessFrame (producer) and the worker thread (consumer). Stop sets
    /// it to null, so no frames can be queued after stopping.
    /// </summary>
    private DataQueue<MotionFrame> _frameQueue = new DataQueue<MotionFrame>(10, false, false);
    private readonly object _syncRoot = new object();
    private Thread _workerThread;
    /// <summary>
    /// Volatile so the worker loop sees the write made by Stop without taking a lock when it reads
    /// the flag.
    /// </summary>
    private volatile bool _isStopping;
    private volatile bool _isStarted;
    /// <summary>
    /// Smallest plate height seen so far while auto scale is on. It starts at 200 and only ever
    /// shrinks; RecognizeFrame divides it by 150 to get the scale factor.
    /// </summary>
    private double _minPlateHeight = 200.0;
    /// <summary>
    /// MinValue means no motion has been seen yet; ProcessFrame uses this to decide whether frames
    /// without motion may be queued.
    /// </summary>
    private DateTime _lastMotionTime = DateTime.MinValue;
    private PlateRecognizer _plateRecognizer;


    /// <summary>
    /// Обработчик финализации экземпляра
    /// </summary>
    ~PlateAnalystPlugin()
    {
        try
        {
            // Stop calls GC.SuppressFinalize, so this finalizer runs only for instances that were
            // never stopped. An exception here is logged instead of escaping onto the finalizer
            // thread.
            Dispose();
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, "~CalvaraPlateRecognitionAnalyst");
        }
    }

    public override void Initialize(Guid guid, IPluginAnalystToolSet toolSet, PluginEnvironment environment)
    {
        base.Initialize(guid, toolSet, environment);
        try
        {
            _isStopping = false;
            // Fails early when the recognition engine libraries are missing and reports the path
            // that was searched; the exception is wrapped in the catch below.
            if (!EngineLibraryPaths.CheckEngineLibraryExists())
            {
                throw new DirectoryNotFoundException("Путь поиска: " + EngineLibraryPaths.EngineSystemPath);
            }

            // Settings are loaded into channelSettings before the thread starts, because the
            // worker receives them as its start argument and reads them from then on.
            ChannelSettingsLoader.LoadChannelSettings(channelSettings);
            _workerThread = new Thread(ProcessQueue)
            {
                IsBackground = true,
                Name = "PlateAnalise",
                Priority = SDKCommon.DefaultPluginThreadPriority
            };

            _workerThread.Start(channelSettings);

            // Set only after a successful start, so Stop joins the thread only when one was
            // actually started.
            _isStarted = true;
        }
        catch (Exception ex)
        {
            string message = "Ошибка при инициализации модуля";
            PlateRecognitionCommon.Logger.LogInfoException(ex, message);
            // Any failure is logged and rethrown as CarException with the original exception as
            // its inner exception.
            throw new CarException(message, ex);
        }
    }

    public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background)
    {
        try
        {
            // Before the first motion, frames without motion objects are dropped, so queuing
            // begins only once motion appears.
            if (_lastMotionTime == DateTime.MinValue)
            {
                if (motionMap?.motionObjects == null) return;

                MotionFrame option = new MotionFrame(image.Timestamp, ((ImageDataBase<byte>)image).Size.Width, image.Size.Height, image.Stride, image.Data, motionMap);

                _lastMotionTime = DateTime.UtcNow;

                _frameQueue.Enqueue(option);
            }
            else
            {
                if (motionMap?.motionObjects == null)
                {
                    // Frames without motion keep being queued, with a null motion map, for two
                    // seconds after the last motion. For example, with motion at 10.0 s, a still
                    // frame at 11.5 s is queued and one at 12.1 s is dropped.
                    var diff = DateTime.UtcNow - _lastMotionTime;
                    if (diff.TotalSeconds > 2)
                        return;

                    MotionFrame option = new MotionFrame(image.Timestamp, ((ImageDataBase<byte>)image).Size.Width, image.Size.Height, image.Stride, image.Data, null);

                    _frameQueue.Enqueue(option);
                }
                else
                {
                    MotionFrame option = new MotionFrame(image.Timestamp, ((ImageDataBase<byte>)image).Size.Width, image.Size.Height, image.Stride, image.Data, motionMap);

                    // A frame with motion restarts the two-second window.
                    _lastMotionTime = DateTime.UtcNow;

                    _frameQueue.Enqueue(option);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors, including the null _frameQueue left after Stop, are logged so that one bad
            // frame does not throw into the host.
            PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при попытке обработать кадр");
        }
    }

    public override void Stop()
    {
        try
        {
            // A repeated call returns here, so base.Stop runs only once, although the finally
            // block still runs again.
            if (_isStopping) return;

            if (!_isStopping)
            {
                lock (_syncRoot)
                {
                    _isStopping = true;
                }

                if (_isStarted)
                {
                    if (_workerThread != null
                        && _workerThread.IsAlive)
                    {
                        // Waits up to two minutes for the worker to see _isStopping and release
                        // the recognizers in its finally block; after that timeout Stop continues
                        // anyway.
                        _workerThread.Join(120000);
                    }
                    _isStarted = false;
                }
            }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при попытке освободить ресурсы авто модуля");
        }
        finally
        {
            // Runs even if stopping threw. Clearing and nulling the queue discards every frame not
            // yet processed.
            _frameQueue?.Clear();
            _frameQueue = null;

            GC.SuppressFinalize(this);
            GC.Collect();
        }

        base.Stop();

    }

    public override VAPixelFormat GetPixelFormat()
    {
        return VAPixelFormat.Grayscale;
    }

    public override TimeSpan GetFrameInterval()
    {
        // 80 ms between frames, about 12.5 frames per second.
        return TimeSpan.FromMilliseconds(80.0);
    }

    /// <summary>
    /// Вызывается при открытии окна настроек плагина в мониторинге. Должен возвращать текущие настройки (packagedSettings) или null, если настройки не созданы.
    /// </summary>
    /// <param name="guid">GUID, под которым зарегистрирован модуль.</param>
    /// <param name="host">Окно настроек.</param>
    /// <param name="settings">Настройки модуля</param>
    public override PluginSettings ShowSettings(Guid guid, ISettingsHost host, PluginSettings settings)
    {
        // Returns the passed settings unchanged, so opening the window alters nothing.
        return settings;
    }

    private void ProcessQueue(object state)
    {
        try
        {
            ChannelSettings channelSettings = state as ChannelSettings;

            // With no settings, or with analysis disabled, the thread exits at once. ProcessFrame
            // still fills the queue, but nothing drains it.
            if (channelSettings == null || !channelSettings.PluginPlateAnaliseEnabled) return;

            int plateWidth = 0;
            int plateHeight = 0;
            uint frameNumber = 0;
            Dictionary<uint, string> plateEvents = new Dictionary<uint, string>();
            bool isOpened = false;
            PlateRecognizer2 processImages = null;

            bool isDebuggerAttached = Debugger.IsAttached;
            // The worker waits ten seconds before it creates the recognizers.
            Thread.Sleep(10000);
            try
            {
                // The recognizers are created under sharedLock, the same lock that OpenRecognizer
                // receives later.
                lock (sharedLock)
                {
                    processImages = new PlateRecognizer2();
                    _plateRecognizer = new PlateRecognizer(channelSettings, processImages);
                }

                // Цикл получения\обработчки кадров
                while (!_isStopping)
                {

                    // A null result is skipped. The loop re-tests _isStopping after every Dequeue
                    // call, which is how Stop ends it.
                    MotionFrame dataframe = _frameQueue.Dequeue(500);
                    if (dataframe != null)
                    {
                        HaspNativeInfo[] charCompleteRects = RecognizeFrame(isDebuggerAttached, dataframe, channelSettings, processImages, frameNumber, ref isOpened, ref plateWidth, ref plateHeight);
                        if (charCompleteRects != null && charCompleteRects.Length > 0)
                        {
                            for (int index = 0; index < charCompleteRects.Length; ++index)
                            {
                                // With auto scale on, the difference LicenseType minus ProductId
                                // of a detection replaces _minPlateHeight when it is smaller,
                                // which changes the scale factor used for later frames.
                                if (channelSettings.ModuleEnableAutoScale && charCompleteRects[index].LicenseType - charCompleteRects[index].ProductId < _minPlateHeight)
                                    _minPlateHeight = charCompleteRects[index].LicenseType - charCompleteRects[index].ProductId;
                                // plateEvents and _recognizedQueue are passed by ref and persist
                                // across frames for the tracker.
                                _plateRecognizer.TrackPlateEvent(ref plateEvents, charCompleteRects[index], ref _recognizedQueue, dataframe);
                            }
                        }
                        // Counts only frames actually dequeued, whether or not they produced
                        // detections.
                        ++frameNumber;
                    }
                }
            }
            finally
            {
                // The recognizers are released even when the loop ends by an exception, such as a
                // failed open rethrown from RecognizeFrame.
                processImages?.Dispose();
                _plateRecognizer?.Release();
            }
        }
        catch (ThreadAbortException ex)
        {
            // Logged separately; the runtime rethrows ThreadAbortException when this catch block
            // ends.
            PlateRecognitionCommon.Logger.LogException(ex, "Process one frame And Abort");
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Process one frame");
        }
    }

    public static object BuildSettingsSnapshot()
    {
        try
        {
            var channelSettings = ChannelSettingsLoader.LoadChannelSettings(null);
            GeneralSettings generalSettings = ChannelSettingsLoader.LoadGeneralSettings(null);
            ServersCalvaraCountriesParser serversCalvaraCountriesParser = new ServersCalvaraCountriesParser();
            SettingsWithAllowedCountries settingsWithAllowedCountries = new SettingsWithAllowedCountries
            {
                ChannelSettings = channelSettings,
                GeneralSettings = generalSettings,
                AllAllowedCountries = serversCalvaraCountriesParser.GetAllAllowedCountries
            };

            return settingsWithAllowedCountries;
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, "Автономера Complete. Ошибка при обработке запроса на получение настроек на сервере.");
            return new SettingsWithAllowedCountries();//в случае неудачи вернем пустышку
        }
    }

    // The settings windows (091's VitSettingsWindow, VitSettingsEditor) read the server's settings with whether a key is
    // loaded and the SDK installed.
    public override object GetAdditionalInfo() => new PlateRecognition.Settings.Vit.Settings.SettingsTranslationOutput(
        BuildSettingsSnapshot() as SettingsWithAllowedCountries, IsKeyLoaded(), SpecialPaths.IsInstalledSdkVersionActual());

    // The key's loader reads the key once and fails for good when there is none.
    private static bool IsKeyLoaded()
    {
        // True only when at least one feature id is enabled. Only TypeInitializationException maps
        // to false; any other exception reaches the caller.
        try { return HaspKeyLoader.GetEnabledFeatureIds().Count > 0; }
        catch (TypeInitializationException) { return false; }
    }

    public void LoadSettings(byte[] data)
    {
        // data must hold a ChannelSettings written by SaveSettings; a null array throws from the
        // MemoryStream constructor.
        using (MemoryStream memoryStream = new MemoryStream(data))
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            ChannelSettings channelSettings = (ChannelSettings)binaryFormatter.Deserialize(memoryStream);
            ChannelSettingsLoader.LoadChannelSettings(channelSettings);
            channelSettings = channelSettings;
        }
    }

    public byte[] SaveSettings()
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // Falls back to freshly loaded settings when the instance has none, so the output
            // always contains a ChannelSettings.
            binaryFormatter.Serialize(memoryStream, channelSettings ?? ChannelSettingsLoader.LoadChannelSettings(null));
            return memoryStream.ToArray();
        }
    }

    private HaspNativeInfo[] RecognizeFrame(bool isDebuggerAttached, MotionFrame currentFrame, ChannelSettings channelSettings, PlateRecognizer2 processImages, uint frameNumber, ref bool isOpened, ref int plateWidth, ref int plateHeight)
    {
        // With a debugger attached the engine is bypassed: each frame waits ten seconds and yields
        // one synthetic plate.
        if (isDebuggerAttached)
        {
            //код во время отладки
            Thread.Sleep(10000);

            return CreateDebugPlates();
        }
        //в боевом режиме

        if (!isOpened)
        {
            try
            {
                // The SDK version is checked only while the recognizer is not yet open; a mismatch
                // throws just like any other open failure.
                CheckSdkVersion();
                // A false result gives an empty array for this frame, and the next frame tries to
                // open again unless OpenRecognizer set isOpened.
                if (!_plateRecognizer.OpenRecognizer(ref isOpened, ref plateWidth, ref plateHeight, sharedLock, currentFrame)) return new HaspNativeInfo[0];
            }
            catch (Exception)
            {
                // OnRecognizerOpenFailed runs before the rethrow, and the rethrow ends the worker
                // thread through the handlers in ProcessQueue.
                OnRecognizerOpenFailed();
                throw;
            }
        }
        else
            _plateRecognizer.ApplyPlateSize(ref plateWidth, ref plateHeight, currentFrame);

        // Auto scale divides the smallest plate height by 150; for example, 200 gives 1.33 and 120
        // gives 0.8.
        if (channelSettings.ModuleEnableAutoScale &&
            processImages.IsOpened)
            processImages.SetScaleFactor(_minPlateHeight / 150.0);
        // Explicit width and height factors are applied after the auto factor, so when both apply,
        // the explicit call is the last one made for the frame.
        if (channelSettings.PlateScaleFactorHeight > 0.0 &&
            channelSettings.PlateScaleFactorWidth > 0.0 &&
            processImages.IsOpened)
            processImages.SetScaleFactor(channelSettings.PlateScaleFactorWidth, channelSettings.PlateScaleFactorHeight);

        // _isStopping is passed by value, so this call sees the flag as it was at the moment of
        // the call.
        return _plateRecognizer.DetectPlates(currentFrame, _isStopping, frameNumber, _syncRoot);
    }

    private static void CheckSdkVersion()
    {
        if (SpecialPaths.IsInstalledSdkVersionActual()) return;

        // The message reports both the required and the installed SDK version.
        throw new CarException(string.Format("Fail required sdk version ({0}), ", SpecialPaths.RequiredSdkVersion) +
                                   string.Format("installed ({0})", SpecialPaths.GetInstalledSdkVersion()));
    }

    //Только для отладки этот синтетический колтыль
    private static HaspNativeInfo[] CreateDebugPlates()
    {
        // Seeded from a new Guid so that instances created in quick succession differ; Next(902,
        // 998) yields 902 to 997.
        Random random = new Random(Guid.NewGuid().GetHashCode());
        return new[] {
            new HaspNativeInfo {
                // DateTime ticks are 100 ns units, so dividing by 10 gives microseconds.
                VendorCode = "е" + random.Next(902, 998) + "ое159", SerialNumber = "zXXXzz|xxx", ExpiryTime = DateTime.UtcNow.Ticks / 10L, IssueTime = DateTime.UtcNow.Ticks / 10L, LastCheckTime = DateTime.UtcNow.Ticks / 10L }
        };//for debug
    }
}
