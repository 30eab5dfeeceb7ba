/*
 * Registers the smoke and fire analyst with the host and runs it on each frame. The plugin stores
 * the host's AppInfo and registers SmokeFireDetectorAnalyst. The analyst reads channel settings in
 * Initialize, then on its first ProcessFrame builds the detectors those settings select, at the
 * scaled frame size. Each frame is scaled toward 320x240, pinned and passed in one AnalysisContext
 * to every detector, and their non-null events are forwarded to the host; a failed initialisation
 * makes later frames return at once.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;

[Guid("71CC342F-9243-4B68-B93C-B387A470AF57")]
public class SmokeFireDetectorServerPlugin : IPlugin
{
    /// <summary>
    /// Returns the same GUID as the class attribute.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("71CC342F-9243-4B68-B93C-B387A470AF57"); }
    }

    public string Name
    {
        // The localized plugin name with a fixed ". Server." suffix.
        get { return Localization.Strings.Plugins.SmokeFireDetector.PluginName + ". Server."; }
    }

    /// <summary>
    /// Проприетарное ПО, которое использует данный модуль анализа реального времени.
    /// </summary>
    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // This must run before the analyst is registered, because SmokeDetector builds its
        // classifier path from AppInfoHolder.AppInfo.AppPath.
        AppInfoHolder.AppInfo = host.GetAppInfo();
        host.RegisterAnalyst(typeof(SmokeFireDetectorAnalyst));
    }
}

[PluginHasSettings]
[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
[PluginGUILocalizedName("Plugins.SmokeFireDetector.PluginName")]
public class SmokeFireDetectorAnalyst : VideoAnalyst
{
    /// <summary>
    /// Detectors in creation order, smoke before fire; null until the first frame and again after
    /// Dispose.
    /// </summary>
    private System.Collections.Generic.List<IDetectionSession> _algorithms;
    /// <summary>
    /// False until the first frame creates the detectors; Initialize resets it, but it does not
    /// reset _errorInInitialization.
    /// </summary>
    bool _initialized;

    /// <summary>
    /// Каталог для ресурсов анализатора относительно каталога приложения.
    /// </summary>
    public const string ResourcesPath = "Plugins\\SmokeFireDetector\\Resources\\";

    private SmokeFireDetectorLogic.SmokeFireDetectorSettings _settings;
    private bool _errorInInitialization = false;

    /// <summary>
    /// Falls back to default settings when the channel has none or holds another settings type,
    /// since the as cast then yields null.
    /// </summary>
    public override void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment pluginEnvironment)
    {
        _settings = pluginEnvironment.pluginSettings.channelSpecificSettings as SmokeFireDetectorLogic.SmokeFireDetectorSettings;
        if (_settings == null)
        {
            _settings = SmokeFireDetectorLogic.SmokeFireDetectorSettings.GetDefaultSettings();
        }
        _initialized = false;
    }

    public override unsafe void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage)
    {
        if (_errorInInitialization)
            return;

        const double scaledWidth = 320;
        const double scaledHeight = 240;

        // Example: 1920x1080 gives factors 6 and 4.5, so 4.5 is used and the frame becomes
        // 427x240; the side with the smaller ratio lands on its target and the other side is at
        // least as large.
        var scaleFactor = Math.Min(imageData.Size.Width / scaledWidth, imageData.Size.Height / scaledHeight);

        var width = (int)Math.Round(imageData.Size.Width / scaleFactor);
        var height = (int)Math.Round(imageData.Size.Height / scaleFactor);

        var quadResolution = new System.Drawing.Size(width, height);
        imageData = ImageScaler.Resize(imageData, quadResolution, IppScaleQuality.Linear);

        try
        {
            // Detectors are created once, at the first scaled size; FireDetector adapts to later
            // size changes, but the smoke detector is not re-initialised.
            if (!_initialized)
            {
                _CreateAlgoritms(width, height);
                _initialized = true;
            }

            PixelBufferDescriptor inputImage = default(PixelBufferDescriptor);
            inputImage.Width = imageData.Size.Width;
            inputImage.Height = imageData.Size.Height;
            inputImage.Stride = imageData.Stride;

            // The buffer stays pinned while every detector runs because AnalysisContext carries
            // the raw pointer, which must not be used after this block.
            fixed (byte* p = imageData.Data)
            {
                inputImage.Data = p;

                var algorithmInput = new AnalysisContext(motionMap, inputImage, imageData);

                for (int i = 0; i < _algorithms.Count; i++)
                {
                    var algorithmOutput = _algorithms[i].DetectEvent(algorithmInput);

                    // A null event means there is nothing to report; IsAlarm is passed along with
                    // the event.
                    if (algorithmOutput.DetectorEvent != null)
                    {
                        this.GenerateEvent(algorithmOutput.DetectorEvent, algorithmOutput.IsAlarm);
                    }
                }
            }
        }
        catch (SEHException)
        {
            throw; // Обязательно необходимо всегда пробрасывать вверх данное исключение.
        }
    }

    /// <summary>
    /// Ignores every command and returns null.
    /// </summary>
    public override object ProcessCommand(object status)
    {
        return null;
    }

    /// <summary>
    /// Disposes every detector, which releases the native smoke handle.
    /// </summary>
    public override void Dispose()
    {
        if (_algorithms != null)
        {
            for (int i = 0; i < _algorithms.Count; i++)
            {
                _algorithms[i].Dispose();
            }
            _algorithms.Clear();
            // Setting the list to null means a later ProcessFrame depends on _initialized being
            // reset by Initialize before detectors exist again.
            _algorithms = null;
        }
    }

    /// <summary>
    /// Returns the incoming settings unchanged.
    /// </summary>
    public override Gardalor.PluginSettings ShowSettings(Guid channelId, ISettingsHost settingsHost, Gardalor.PluginSettings settings)
    {
        return settings;
    }

    /// <summary>
    /// Builds the detectors that the settings select and initialises each one at the scaled size.
    /// Any failed init sets _errorInInitialization so that later frames are skipped; only a smoke
    /// failure throws, so after a fire failure the current frame still runs.
    /// </summary>
    private void _CreateAlgoritms(int width, int height)
    {
        _algorithms = new System.Collections.Generic.List<IDetectionSession>();

        if (_settings.DetectSmoke)
        {
            _algorithms.Add(new SmokeDetector());
        }

        if (_settings.DetectFire)
        {
            // FireLogicKonst selects FDConvolutionNeuralNetwork; any other type selects
            // DetectionPipeline with fixed parameters.
            if (_settings.FireLogicType == SmokeFireDetectorLogic.FireLogicType.FireLogicKonst)
            {
                _algorithms.Add(new FireDetector(
                    new FDConvolutionNeuralNetwork(), 
                    SmokeFireDetector.Server.FireDetectorLogics.FireDebugFlag.None));
            }
            else
            {
                _algorithms.Add(new FireDetector(
                    new DetectionPipeline(0.6, 1e-06, 5d, 10d, 8.1), 
                    SmokeFireDetector.Server.FireDetectorLogics.FireDebugFlag.None));
            }
        }

        // Инициализация всех алгоритмов.
        foreach (var algorithm in _algorithms)
        {
            if (!algorithm.IsValidSize(new System.Windows.Size(width, height)))
            {
                _errorInInitialization = true;
                if (algorithm is SmokeDetector)
                {
                    throw new System.IO.DirectoryNotFoundException(string.Format("Не найден каталог классификатора детектора дыма: AppInfo.AppPath = {0}, ClassifierPath = {1}, ClassifierName = {2}",
                        AppInfoHolder.AppInfo.AppPath, ResourcesPath, SmokeDetector.ClassifierName));
                }
            }
        }
    }

    /// <summary>
    /// Requests a frame every 100 ms.
    /// </summary>
    public TimeSpan GetFrameInterval()
    {
        return new TimeSpan(0, 0, 0, 0, 100);
    }
}
