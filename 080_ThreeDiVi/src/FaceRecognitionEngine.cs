/*
 * Sets up one face-recognition module and hands out its storage, serializer and analyzer objects.
 * Configure must run first: it keeps the settings, builds the capturer configuration from the base
 * path and, under a static lock, lets the first instance clear temporary configs and create the
 * shared native library loader before every instance takes one library reference. SetLimits turns
 * the settings' face-size values into pixel bounds for a frame, and GetAnalyzer feeds those bounds
 * into a fresh capturer config for each new analyzer. Dispose gives back the library reference
 * once, and only if Configure took it.
 */
using FaceRecognition.Settings;
using System;
using System.Linq;

class FaceRecognitionEngine : IFaceRecognitionModule
{
    public bool IsReady
    {
        get
        {
            return _isReady;
        }
    }

    /// <summary>
    /// Never changed after construction, so IsReady always reports true.
    /// </summary>
    private readonly bool _isReady = true;

    public bool IsRecordCountLimited => true;

    /// <summary>
    /// Guards _instanceCount and the one-time creation of the shared _libraryLoader across all
    /// instances.
    /// </summary>
    private static readonly object SyncRoot = new object();

    private static int _instanceCount;

    private volatile bool _disposed;

    /// <summary>
    /// Set only after Acquire returns without throwing, so Dispose never releases a reference this
    /// instance did not take.
    /// </summary>
    private bool _acquired;

    private static NativeLibraryLoader _libraryLoader;

    private FaceSettings _settings;

    private CapturerConfiguration _config;

    /// <summary>
    /// Pixel bounds computed by SetLimits; both stay zero until it is called.
    /// </summary>
    private int _minFaceSize;

    private int _maxFaceSize;

    public void Configure(string basePath, FaceSettings settings)
    {
        _settings = settings;
        _config = new CapturerConfiguration(basePath);
        lock (SyncRoot)
        {
            // Only the first configured instance clears temporary configs, so later instances
            // don't delete files earlier ones may still use.
            if (FaceRecognitionEngine._instanceCount <= 0)
            {
                _config.DeleteTempConfigs();
                if (FaceRecognitionEngine._libraryLoader == null)
                {
                    FaceRecognitionEngine._libraryLoader = new NativeLibraryLoader(_config.DllPath, _config.ConfigDirectory);
                }
            }
            FaceRecognitionEngine._instanceCount++;
        }
        // Each Initialize takes one library reference, and Dispose gives it back with one Release
        // only if the reference was taken.
        FaceRecognitionEngine._libraryLoader.Acquire();
        _acquired = true;
    }

    public IFaceIndexStorage GetStorage()
    {
        return new FaceIndexStore();
    }

    public IIndexSerializer GetIndexSerializer()
    {
        return new FaceIndexSerializer();
    }

    public IFaceAnalyzer GetAnalyzer()
    {
        // Reads the current limits, so call SetLimits before this or the capturer config gets zero
        // bounds.
        return new FaceFrameProcessor(_config.UpdateCapturerConfig(_minFaceSize, _maxFaceSize));
    }

    public void SetLimits(int width = 640, int height = 480)
    {
        // With MinFaceSize 0.1 and the default 640x480 frame, the minimum is 0.1 * 480 = 48
        // pixels; the cast truncates any fraction.
        _minFaceSize = (int)(_settings.ChannelSettings.MinFaceSize * Math.Min(width, height));
        // With MaxFaceSize 0.8 and 640x480, the maximum is 0.8 * 640 = 512 pixels, scaled by the
        // larger side.
        _maxFaceSize = (int)(_settings.ChannelSettings.MaxFaceSize * Math.Max(width, height));
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Set before releasing so a repeated Dispose returns at once instead of releasing twice.
        _disposed = true;
        NativeLibraryLoader libraryLoader = _libraryLoader;
        if (libraryLoader != null && _acquired)
        {
            libraryLoader.Release();
        }
    }
}
