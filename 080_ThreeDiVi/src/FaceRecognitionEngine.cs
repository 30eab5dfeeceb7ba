using FaceRecognition.Settings;
using System;
using System.Linq;

class FaceRecognitionEngine : IAnalystProcessor, IDisposable
{
    public bool IsReady
    {
        get
        {
            return _isReady;
        }
    }

    private readonly bool _isReady = true;

    private static readonly object SyncRoot = new object();

    private static int _instanceCount;

    private volatile bool _disposed;

    private static NativeLibraryLoader _libraryLoader;

    private FaceSettings _settings;

    private ThreeDiViConfig _config;

    private int _minFaceSize;

    private int _maxFaceSize;

    public void Initialize(string basePath, FaceSettings settings)
    {
        _settings = settings;
        _config = new ThreeDiViConfig(basePath);
        lock (SyncRoot)
        {
            // Config preparation and loader creation run only for the first live instance. Later
            // instances reuse the static loader.
            if (FaceRecognitionEngine._instanceCount <= 0)
            {
                _config.Prepare();
                if (FaceRecognitionEngine._libraryLoader == null)
                {
                    FaceRecognitionEngine._libraryLoader = new NativeLibraryLoader(_config.DllPath, _config.ConfigDirectory);
                }
            }
            FaceRecognitionEngine._instanceCount++;
        }
        // Each Initialize takes one library reference, and Dispose gives it back with one Release.
        FaceRecognitionEngine._libraryLoader.Acquire();
    }

    public IFaceDetector CreateDetector()
    {
        return new FaceIndexStore();
    }

    public IFaceIndexSerializer CreateTracker()
    {
        return new FaceIndexSerializer();
    }

    public IFaceAnalyst CreateMatcher()
    {
        // Face size limits come from the last ConfigureFrameSize call. Before that call both are
        // zero.
        return new FaceFrameProcessor(_config.UpdateCapturerConfig(_minFaceSize, _maxFaceSize));
    }

    public void ConfigureFrameSize(int width = 640, int height = 480)
    {
        // Settings are fractions of the frame. With 640x480, a MinFaceSize of 0.1 gives 48 px and
        // a MaxFaceSize of 0.5 gives 320 px.
        _minFaceSize = (int)(_settings.ChannelSettings.MinFaceSize * Math.Min(width, height));
        _maxFaceSize = (int)(_settings.ChannelSettings.MaxFaceSize * Math.Max(width, height));
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // The flag is set first, so a repeated Dispose never releases the shared library twice.
        _disposed = true;
        NativeLibraryLoader libraryLoader = _libraryLoader;
        if (libraryLoader != null)
        {
            libraryLoader.Release();
        }
    }
}
