/*
 * Keeps a process-wide count of users of the native face service behind one static lock. The first
 * Acquire starts the service with the DLL and config paths; if that returns a nonzero code, the
 * count is rolled back and an exception is thrown. Release decrements the count and stops the
 * service when it reaches zero, and the finalizer stops it if references still remain.
 */
using System;
using FaceRecognition.Server.ThreeDiVi;

class NativeLibraryLoader
{
    private static readonly object SyncRoot = new object();
    /// <summary>
    /// Static, so one count is shared by every loader instance in the process.
    /// </summary>
    private static int _referenceCount;

    private readonly string _configPath;

    private readonly string _dllPath;

    public NativeLibraryLoader(string dllPath, string configPath)
    {
        if (dllPath == null)
        {
            throw new ArgumentNullException("dllPath");
        }
        if (configPath == null)
        {
            throw new ArgumentNullException("configPath");
        }
        _dllPath = dllPath;
        _configPath = configPath;
    }

    ~NativeLibraryLoader()
    {
        if (_referenceCount != 0)
        {
            NativeMethods.ThreediviRemoveService();
        }
    }

    public void Acquire()
    {
        lock (SyncRoot)
        {
            // Post-increment compares the old value, so only the 0-to-1 step starts the service.
            if (_referenceCount++ == 0)
            {
                uint errorCode = NativeMethods.ThreediviInitService(_dllPath, _configPath);
                if (errorCode != 0)
                {
                    // Undoing the increment lets the next Acquire try to start the service again.
                    _referenceCount--;
                    throw new ThreeDiViException($"Не удалось загрузить библиотеку модуля распознавания лиц: Путь ({_dllPath}) ErrorCode:{errorCode}");
                }
            }
        }
    }

    public void Release()
    {
        lock (SyncRoot)
        {
            if ((_referenceCount = _referenceCount - 1) == 0)
            {
                NativeMethods.ThreediviRemoveService();
            }
        }
    }
}
