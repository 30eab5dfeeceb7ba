/*
 * Creates or opens a named memory-mapped file, maps a read-write view over its first capacity
 * bytes and pins the view's pointer for raw access through Pointer. Dispose releases the pointer,
 * the view and the file in that order, once, under a lock. The finalizer calls the same Dispose,
 * first logging an error when throwOnFinalization was set.
 */
using System;
using System.IO.MemoryMappedFiles;
using QuabeTec.DecodingServer.Common.SharedMemory;
using System.IO;
using MemoryMappedFileAccess = System.IO.MemoryMappedFiles.MemoryMappedFileAccess;
using MemoryMappedFileRights = System.IO.MemoryMappedFiles.MemoryMappedFileRights;

internal unsafe class SharedMemoryFileHandle : IDisposable
{
    public SharedMemoryFileHandle(string mapFileName, SharedMemoryFileMode sharedMemoryFileMode, int capacity, bool throwOnFinalization = false)
    {
        _mapFileName = mapFileName;
        _throwOnFinalization = throwOnFinalization;

        if (sharedMemoryFileMode == SharedMemoryFileMode.Create)
        {
            // Create mode goes through the platform provider; any other mode requires the mapping
            // to exist already.
            _memoryMappedFile = MutexFactory.GetInstance().GetPlatformProvider().CreateSharedMemoryFile(mapFileName, capacity);
        }
        else
        {
            _memoryMappedFile = MemoryMappedFile.OpenExisting(mapFileName, MemoryMappedFileRights.ReadWrite, HandleInheritability.Inheritable);
        }

        byte* pointer = (byte*)0;
        _viewStream = _memoryMappedFile.CreateViewStream(0, capacity, MemoryMappedFileAccess.ReadWrite);
        // AcquirePointer adds a reference to the view handle, which ReleasePointer in Dispose must
        // drop before the view is closed.
        _viewStream.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
        _pointer = (IntPtr)pointer;
    }


    ~SharedMemoryFileHandle()
    {
        try
        {
            if (_throwOnFinalization)
            {
                ErrorLogger.LogError(
                    "Вызов деструктора ~SharedMemoryFileHandle(): " + _mapFileName);
            }

            // Any exception is logged here so that none escapes the finalizer.
            Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogUnexpectedException(ex, "~SharedMemoryFileHandle");
        }
    } 


    #region IDisposable


    public void Dispose()
    {
        lock (_locker)
        {
            // Repeated calls return here without effect.
            if (_disposed)
                return;

            _disposed = true;

            _viewStream?.SafeMemoryMappedViewHandle.ReleasePointer();
            _viewStream?.Dispose();
            _memoryMappedFile?.Dispose();
            // After an explicit Dispose the finalizer, and its error log, no longer runs.
            GC.SuppressFinalize(this);
        }
    }


    #endregion


    #region фields


    /// <summary>
    /// Указатель на начало отображенной памяти.
    /// </summary>
    public IntPtr Pointer
    {
        get { return _pointer; }
    }


    private readonly IntPtr _pointer;
    private readonly MemoryMappedFile _memoryMappedFile;
    private readonly MemoryMappedViewStream _viewStream;
    private readonly object _locker = new object();
    private bool _disposed;
    private readonly string _mapFileName;
    private readonly bool _throwOnFinalization;


    #endregion
}
