/*
 * Incoming frames pass a motion-based filter in ProcessFrame and are queued in bufferedFrames. A
 * background thread started by Initialize takes them off the queue and lets PlateReader fit the
 * frame size, detect plates and update tracks. With auto scale on, that thread also tunes the
 * recognizer's scale from the narrowest plate seen. Release raises _stopWorking, which the thread
 * loop polls, waits for the thread and drops the queue. Settings travel as a ChannelSettings
 * object that ChannelSettingsLoader completes on load and that Initialize hands to the thread as
 * its start argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using PlateRecognition.Common;
using PlateRecognition.Server.Calvara;
using PlateRecognitionCommon = PlateRecognition.Common.PlateRecognitionCommon;

/// <summary>
/// Видеоаналитика построения трека и распознавания автономеров.
/// </summary>
[PluginGUILocalizedName("AutoVPRSPlugin.CalvaraFullPluginName")]
[System.Runtime.InteropServices.Guid("b102c212-4e53-3ba0-83a3-e761274bcba9")]
[PluginHasSettingsAttribute]
public class CalvaraLogicPlugin : PluginBase
{
    // Шина хранения кадров.
    DataQueue<BufferedFrame> bufferedFrames = new DataQueue<BufferedFrame>(10, false, false);

    // Флаг освобождения ресурсов. Включается во время завершения плагина.
    volatile bool _stopWorking = false;

    // Поток анализа поступающих кадров (распознавание и построение треков).
    Thread _thrAnalise = null;

    // Флаг что поток был запущен.
    volatile bool _thrStarted = false;

    // Поиск и трекинг номеров на кадрах.
    PlateReader _plateReader = null;

    // Синхронизация доступа к данным трекинга.
    readonly object _lock = new object();

    /// <summary>
    /// Минимальная ширина найденного номера, используется для масштабирования.
    /// </summary>
    private double _platePegSize = 200;

    /// <summary>
    /// Момент времени когда был подан первый кадр после некоторого простоя. Для фильтра пропуска кадров.
    /// </summary>
    private DateTime _firstFrameTime = DateTime.MinValue;

    /// <summary>
    /// Деструктор объекта.
    /// </summary>
    ~CalvaraLogicPlugin()
    {
        Dispose();
    }

    /// <summary>
    /// Инициализация видеоанализатора. Вызывается перед подачей первого кадра.
    /// </summary>
    /// <param name="id">Идинтификатор канала.</param>
    /// <param name="archive">Поиск в архиве.</param>
    /// <param name="environment">среда сервера видеонаблюдения.</param>
    public override void Initialize(Guid id, IArchiveEventsReader archive, PluginEnvironment environment)
    {
        base.Initialize(id, archive, environment);
        try
        {
            this._stopWorking = false;

            // The engine is checked before any work, so a missing recognition engine fails
            // Initialize at once; the exception carries the search path and is wrapped below.
            bool allNot64 = !EngineLibraryPaths.CheckEngineLibraryExists();
            if (allNot64)
            {
                throw new DirectoryNotFoundException($"Путь поиска: {EngineLibraryPaths.EngineSystemPath}");
            }

            // The returned object is discarded: when ChannelSettings holds a ChannelSettings
            // instance, the loader completes that same instance in place, so the thread below sees
            // the derived country list and dynamic parameters.
            ChannelSettingsLoader.LoadChannelSettings(this.ChannelSettings);

            // This is a background thread with a 100 KB stack (100 * 1024 bytes), so it does not
            // keep the process alive; the settings object is its start argument, and a null or
            // non-ChannelSettings argument makes it exit at once.
            this._thrAnalise = new Thread(this.ThrAnalise, 100 * 1024)
            {
                IsBackground = true,
                Name = "PlateAnalise",
                Priority = SDKCommon.DefaultPluginThreadPriority,
            };

            this._thrAnalise.Start(this.ChannelSettings);
            // Release only joins the thread when this flag is set, so it is raised after Start has
            // returned.
            this._thrStarted = true;
        }
        catch (Exception ex)
        {
            string strError = "Ошибка при инициализации модуля";
            PlateRecognitionCommon.Logger.LogInfoException(ex, strError);
            // Any failure, including the missing engine, is logged and rethrown with a fixed
            // message and the original as inner exception, so the host sees Initialize fail.
            throw new Exception(strError, ex);
        }
    }

    /// <summary>
    /// Передача фрейма и данных компьютерного зрения для анализа.
    /// </summary>
    /// <param name="image">Исходное изображение.</param>
    /// <param name="motionMap">Данные компьютерного зрения анализа движения.</param>
    /// <param name="backgroundImage">Данные компьютерного зрения анализа фона.</param>
    public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage backgroundImage)
    {
        try
        {
            // _firstFrameTime stays at MinValue until the first frame with motion objects arrives,
            // and frames without them are dropped before that; it is never reset to MinValue, so
            // this branch only runs until that first motion frame.
            if (_firstFrameTime == DateTime.MinValue)
            {
                if (motionMap == null || motionMap.motionObjects == null)
                {
                    return;
                }
                //Первый поданный кадр с объектом. Просто добавляем и фиксируем момент наблюдения первого кадра после простоя.
                var bfr = new BufferedFrame(image.Timestamp, image.Size.Width, image.Size.Height, image.Stride,
                image.Data, motionMap);
                _firstFrameTime = DateTime.UtcNow;

                bufferedFrames.Enqueue(bfr);
            }
            else if (motionMap == null || motionMap.motionObjects == null)
            {
                // Frames without motion are still queued for two seconds after the last motion
                // frame, with a null motion map; for example, with motion at 10.0 s, an empty
                // frame at 11.5 s is queued and one at 12.1 s is dropped.
                if ((DateTime.UtcNow - _firstFrameTime).TotalSeconds <= 2)
                {
                    var bfr = new BufferedFrame(image.Timestamp, image.Size.Width, image.Size.Height, image.Stride,
                        image.Data, null);
                    bufferedFrames.Enqueue(bfr);
                }
            }
            else
            {

                var bfr = new BufferedFrame(image.Timestamp, image.Size.Width, image.Size.Height, image.Stride,
                    image.Data, motionMap);
                // Every motion frame moves the two-second window forward, so the field holds the
                // time of the last frame with motion rather than the first.
                _firstFrameTime = DateTime.UtcNow;

                bufferedFrames.Enqueue(bfr);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so that one bad frame does not break the host's
            // frame delivery.
            PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при попытке обработать кадр");
        }
    }

    /// <summary>
    /// Освобождение ресурсов. Вызывается после завершения посылки данных.
    /// Внимание завершает параллельный поток для его корректного завершения рекомендуется
    /// проверять значение stopWorking в методе ProcessFrame() и выполнять важные операции только при stopWorking = false
    /// </summary>
    public override void Release()
    {
        try
        {
            // A second call returns here; the finally block still runs, and its null-conditional
            // Clear copes with the already-null queue, but base.Release is skipped.
            if (_stopWorking)
            {
                return;
            }

            if (!_stopWorking)
            {
                lock (_lock)
                {
                    // The thread loop checks this flag between frames; since Dequeue waits at most
                    // 500 ms, the loop notices within about that time plus the current frame's
                    // processing.
                    _stopWorking = true;
                }

                if (_thrStarted)
                {
                    if ((_thrAnalise != null) && _thrAnalise.IsAlive)
                    {
                        // Waits at most 120000 ms, two minutes, for the loop to end and for the
                        // finally block in ThrAnalise to dispose the recognizer and release the
                        // reader; after a timeout Release carries on regardless.
                        _thrAnalise.Join(120000);
                    }
                    _thrStarted = false;
                }
            }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при попытке освободить ресурсы авто модуля");
        }
        finally
        {
            bufferedFrames?.Clear();
            bufferedFrames = null;

            // The finalizer is suppressed after cleanup so Dispose is not called again from the
            // finalizer thread.
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        base.Release();
    }

    /// <summary>
    /// Получение входящего формата изображения.
    /// </summary>
    /// <returns></returns>
    public override VAPixelFormat GetFormat()
    {
        // Frames are requested as 8-bit grayscale; the image data and stride passed into
        // BufferedFrame follow that format.
        return VAPixelFormat.BitmapGray8;
    }

    /// <summary>
    /// Минимальный интервал между кадрами анализа движения.
    /// </summary>
    /// <returns></returns>
    public override TimeSpan GetMotionMinFrame()
    {
        // 80 ms between motion-analysis frames allows at most 12.5 such frames per second.
        return TimeSpan.FromMilliseconds(80);
    }

    /// <summary>
    /// Проверка настроек канала.
    /// </summary>
    /// <param name="channelId">Идентификатор канала.</param>
    /// <param name="host">среда взаимодействия с сервером видеонаблюдения.</param>
    /// <param name="settings">текущие настройки сервера видеонаблюдения.</param>
    /// <returns>настройки сервера видеонаблюдения.</returns>
    public override PluginSettings ValidateSettings(Guid channelId, ISettingsHost host, PluginSettings settings)
    {
        // Settings are accepted unchanged; derived values are filled in by ChannelSettingsLoader
        // when settings are loaded.
        return settings;
    }

    #region Поток анализа кадров на предмет распознавания автономеров и построения треков
    /// <summary>
    /// Анализирует поступающие кадры (строит трек и распознает автономера).
    /// </summary>
    /// <param name="obj"></param>
    private void ThrAnalise(object obj)
    {
        try
        {
            // Disabled plate analysis or a missing settings object ends the thread immediately,
            // without reading the queue.
            var channelSettings = obj as ChannelSettings;
            if (channelSettings == null || !channelSettings.PluginPlateAnaliseEnabled)
            {
                return;
            }

            // currentIndent and maxIndent are frame geometry state carried by reference across
            // frames through TryApplyFrameSize and ApplyFrameSize; dictLog is likewise passed to
            // every UpdateTrackedPlates call, and intFram counts frames that passed the size step.
            int currentIndent = 0;
            int maxIndent = 0;
            uint intFram = 0;
            Dictionary<uint, string> dictLog = new Dictionary<uint, string>();
            bool started = false;
            PlateRecognizer plateRecognizer = null;

            // Ten one-second sleeps delay engine creation by about ten seconds; _stopWorking is
            // not checked during this wait, so a Release issued then blocks until the wait ends.
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);

            try
            {
                // The engine objects are created under the shared PluginBase.EngineLock, the same
                // lock handed to TryApplyFrameSize, so creation is serialized with that call.
                lock (PluginBase.EngineLock)
                {
                    plateRecognizer = new PlateRecognizer();
                    _plateReader = new PlateReader(channelSettings, plateRecognizer);
                }

                while (!this._stopWorking)
                {
                    // Waits up to 500 ms for a frame, so even with an empty queue the loop
                    // rechecks _stopWorking about twice a second.
                    var frame = bufferedFrames.Dequeue(500);
                    if (frame != null)
                    {
                        // Until TryApplyFrameSize succeeds and sets started through its ref
                        // parameter, frames are skipped with continue and not counted in intFram;
                        // after that, every frame goes through ApplyFrameSize.
                        if (!started)
                        {
                            if (!_plateReader.TryApplyFrameSize(ref started, ref currentIndent, ref maxIndent, PluginBase.EngineLock, frame))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            _plateReader.ApplyFrameSize(ref currentIndent, ref maxIndent, frame);
                        }

                        // With auto scale on, the scale factor is _platePegSize / 150: the
                        // starting 200 gives about 1.33, and a narrowest plate of 120 gives 0.8;
                        // IsHandleValid keeps the call from reaching a recognizer without a live
                        // handle.
                        if (channelSettings.ModuleEnableAutoScale && plateRecognizer.IsHandleValid)
                        {
                            plateRecognizer.SetScaleFactor(_platePegSize / 150);
                        }

                        // _stopWorking is passed by value, so DetectPlates sees the flag as it was
                        // at the moment of the call.
                        DetectedPlate[] arr = _plateReader.DetectPlates(frame, _stopWorking, intFram, _lock);

                        if ((arr != null) && (arr.Length != 0))
                        {
                            for (var i = 0; i < arr.Length; i++)
                            {
                                // _platePegSize only ever shrinks to the narrowest plate width
                                // seen and is never reset, so one small detection lowers the scale
                                // for the rest of the run.
                                if (channelSettings.ModuleEnableAutoScale &&
                                    arr[i].Width < _platePegSize)
                                {
                                    _platePegSize = arr[i].Width;
                                }

                                _plateReader.UpdateTrackedPlates(ref dictLog, arr[i], ref _speedPhotoMultiPegColor, frame);
                            }
                        }
                        // Counts every frame that got past the size step, whether or not any
                        // plates were found.
                        intFram++;
                    }
                }
            }
            finally
            {
                // This block also runs when the loop ends by exception, so the recognizer and
                // reader are freed on any exit from the block above.
                if (plateRecognizer != null)
                {
                    plateRecognizer.Dispose();
                }

                if (_plateReader != null)
                {
                    _plateReader.Release();
                }
            }
        }
        catch (ThreadAbortException abortEx)
        {
            // ThreadAbortException is logged here; the runtime raises it again at the end of this
            // catch block.
            PlateRecognitionCommon.Logger.LogException(abortEx, "Process one frame And Abort");
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Process one frame");
        }
    }

    #endregion

    #region Handle Settings
    /// <summary>
    /// Получение настроек модуля.
    /// </summary>
    /// <returns></returns>
    public static object BuildServerSettings()
    {
        try
        {
            // Passing null makes the loader start from a new ChannelSettings, so this works
            // without a running channel.
            ChannelSettings channelSettings = ChannelSettingsLoader.LoadChannelSettings(null);
            GeneralSettings generalSettings = ChannelSettingsLoader.LoadGeneralSettings(null);
            var countriesParser = new ServersCalvaraCountriesParser();

            return new SettingsWithAllowedCountries()
            {
                ChannelSettings = channelSettings,
                GeneralSettings = generalSettings,
                AllAllowedCountries = countriesParser.GetAllAllowedCountries
            };
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogInfoException(ex, "Автономера Complete. Ошибка при обработке запроса на получение настроек на сервере.");
            // On any failure an empty SettingsWithAllowedCountries is returned, so callers get an
            // object instead of an exception.
            return new SettingsWithAllowedCountries();
        }
    }

    /// <summary>
    /// Получение настроек канала.
    /// </summary>
    /// <returns></returns>
    public override object GetSettings()
    {
        // BuildServerSettings already returns this type, so the cast yields the same object.
        return BuildServerSettings() as SettingsWithAllowedCountries;
    }

    /// <summary>
    /// Установка настроек модуля.
    /// </summary>
    /// <param name="stSettings"></param>
    public override void LoadSettings(byte[] stSettings)
    {
        using (MemoryStream ms = new MemoryStream(stSettings))
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var currentCfg = (ChannelSettings)bf.Deserialize(ms);

            // The loader completes the deserialized object in place before it becomes the
            // channel's settings; its return value is not needed because currentCfg itself is
            // modified.
            ChannelSettingsLoader.LoadChannelSettings(currentCfg);
            this.ChannelSettings = currentCfg;
        }
    }

    /// <summary>
    /// Сохранения настроек в байт-массив.
    /// </summary>
    /// <returns></returns>
    public override byte[] SaveSettings()
    {
        using (MemoryStream ms = new MemoryStream())
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // When no channel settings are set, defaults built by the loader from null are
            // serialized instead.
            bf.Serialize(ms, this.ChannelSettings ?? ChannelSettingsLoader.LoadChannelSettings(null));

            return ms.ToArray();
        }
    }
    #endregion
}
