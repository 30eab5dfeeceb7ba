/*
 * Plays audio through the Windows waveOut API by cycling a ring of pinned buffers on a worker
 * thread. Initialize opens the device with a static callback, and Play starts the thread, which
 * allocates the ring, then repeatedly waits for the next buffer to come back, asks the fill
 * delegate for data and queues that buffer. The device callback signals each buffer through a
 * GCHandle stored in its header. AsyncStop and SyncStop reset the device and raise the disposing
 * flag under a shared lock, and Dispose stops playback before closing the handle; Initialize must
 * run before Play.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using Gardalor.Sound;
using Gardalor.Util;
using Common.Windows.Win32Native.Winmm;

public class WaveOutPlayer : ISoundPlayer
{
    const int CallbackFunction = 0x00030000;
    const int minuteInMs = 60000;

    readonly int _bufferCount;
    readonly BufferFillEventHandler _mFillProc;
    WaveBuffer _firstBuffer, _currentBuffer;
    /// <summary>
    /// Volatile because the stop methods set it from other threads while the play loop reads it
    /// without taking the lock.
    /// </summary>
    volatile bool _mIsDisposing;
    ThreadWrapper _mThread;
    int _bufferSize;
    /// <summary>
    /// Orders stopping against queuing: a buffer is written only while holding this lock and after
    /// rechecking the flag, so none is queued after a reset.
    /// </summary>
    readonly object _mDisposeLock = new object();
    /// <summary>
    /// Kept in a field so the delegate stays reachable for as long as the native side may call it.
    /// </summary>
    readonly WinmmNative.WaveOutProc waveOutCallback = new WinmmNative.WaveOutProc(WaveBuffer.OnWaveOutDone);
    IntPtr _mWaveOut = IntPtr.Zero;

    public WaveOutPlayer(WaveFormat format, int bufferSize, int bufferCount, BufferFillEventHandler fillProc)
    {
        _mFillProc = fillProc;

        Format = format;

        BufferSize = bufferSize;
        _bufferCount = bufferCount;
    }

    public static int NumDevices
    {
        get
        {
            return WinmmNative.WaveOutGetNumDevs();
        }
    }

    public bool Initialize()
    {
        try
        {
            int deviceNumber = -1;
            // Opens device number -1 in callback mode; any result other than NoError becomes an
            // exception, which is logged here and reported as false.
            MmHelper.ThrowIfError(WinmmNative.waveOutOpen(out _mWaveOut, (IntPtr)deviceNumber, Format, waveOutCallback, IntPtr.Zero, CallbackFunction));
        }
        catch(Exception ex)
        {
            AppLog.Exception(ex,"Ошибка инициализации waveOut");
            return false;
        }
        return true;
    }


    public int Volume
    {
        get
        {
            if ( _mWaveOut == IntPtr.Zero )
            {
                return 0;
            }
            int v;
            MmHelper.ThrowIfError(WinmmNative.WaveOutGetVolume(_mWaveOut, out v));
            // Reads only the low 16 bits and scales them to 0-100: a raw 0x7FFF gives
            // 32767*100/65535 = 49.
            return (v&0xffff) *100 /0xffff;
        }
        set
        {
            if ( _mWaveOut == IntPtr.Zero )
            {
                return;
            }
            // Scales 0-100 to 0-65535 and writes the same level into both 16-bit halves, so 50
            // gives 32767, sent as 0x7FFF7FFF; values outside 0-100 are not clamped.
            int v = value * 0xffff / 100;
            MmHelper.ThrowIfError(WinmmNative.WaveOutSetVolume(_mWaveOut, v << 16 | v));
        }
    }
    
    public WaveFormat Format { get; private set; }
    public int BufferSize { get { return _bufferSize; } private set { _bufferSize = value; } }

    public void Play()
    {
        // Clears the flag left by an earlier stop so the new thread's loop can run.
        _mIsDisposing = false;
        _mThread = ThreadWrapper.Run(ThreadProc, "Sound play thread");
    }

    public void Dispose()
    {
        if ( _mWaveOut == IntPtr.Zero )
        {
            return;
        }
        try
        {
            // The worker thread is stopped first because its buffers are still prepared against
            // this handle.
            SyncStop();
            MmHelper.ThrowIfError(WinmmNative.WaveOutClose(_mWaveOut));
        }
        finally
        {
            // The handle is cleared even if closing fails, so a later Dispose or the finalizer
            // returns early.
            _mWaveOut = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

    }

    public void AsyncStop()
    {
        lock ( _mDisposeLock )
        {
            if ( _mWaveOut != IntPtr.Zero )
            {
                // The reset hands back all queued buffers, which wakes the play loop's wait;
                // unlike SyncStop, this method does not wait for the thread to end.
                MmHelper.ThrowIfError(WinmmNative.WaveOutReset(_mWaveOut));
            }
            _mIsDisposing = true;
        }
    }

    public void SyncStop()
    {
        if ( _mThread != null )
        {
            lock ( _mDisposeLock )
            {
                if ( _mWaveOut != IntPtr.Zero )
                {
                    MmHelper.ThrowIfError(WinmmNative.WaveOutReset(_mWaveOut));
                }
                _mIsDisposing = true;
            }
            if ( _mThread.IsAlive )
            {
                // Waits up to 30 seconds (60000 / 2 ms), then drops the thread reference whether
                // or not the thread has ended.
                _mThread.TryJoin(minuteInMs / 2);
            }
            _mThread = null;
        }
    }

    ~WaveOutPlayer()
    {
        Dispose();
    }

    void ThreadProc(ThreadArgs threadArgs)
    {
        try
        {
            _AllocateBuffers(BufferSize, _bufferCount);

            while ( threadArgs.IsNotCanceled && !_mIsDisposing )
            {
                // Blocks until the next ring buffer has been played, then lets the fill delegate
                // write Size bytes into its pinned memory.
                _SelectCurrentBuffer();
                _mFillProc(_currentBuffer.DataPointer, _currentBuffer.Size);

                lock ( _mDisposeLock )
                {
                    // A stop that arrived during filling wins, so the freshly filled buffer is not
                    // queued after the reset.
                    if ( _mIsDisposing )
                    {
                        break;
                    }
                    _currentBuffer.WriteToDevice();
                }
            }
            // Waits for every queued buffer to come back before freeing, unless the token is
            // canceled.
            _FinalArrayBufferFlush(threadArgs.CancellationToken);
            _FreeBuffers();
        }
        catch ( ThreadAbortException )
        {
        }
        catch ( Exception ex )
        {
            AppLog.Exception(ex, String.Empty);
            // On failure the device is reset so the driver no longer holds any buffer when the
            // ring is freed; an error while freeing is only logged.
            lock ( _mDisposeLock )
            {
                if ( _mWaveOut != IntPtr.Zero )
                {
                    WinmmNative.WaveOutReset(_mWaveOut);
                }
            }
            try
            {
                _FreeBuffers();
            }
            catch ( Exception freeEx )
            {
                AppLog.Exception(freeEx, String.Empty);
            }
        }
    }

    void _AllocateBuffers(int bufferSize, int bufferCount)
    {
        // Frees any previous ring, then links bufferCount buffers into a circle; with a count of
        // zero or less, no buffer is created.
        _FreeBuffers();
        if ( bufferCount > 0 )
        {
            _firstBuffer = new WaveBuffer(_mWaveOut, bufferSize);
            var current = _firstBuffer;
            try
            {
                for ( int i = 1; i < bufferCount; i++ )
                {
                    var next = new WaveBuffer(_mWaveOut, bufferSize);
                    current.nextBuffer = next;
                    current = next;
                }
            }
            finally
            {
                // Closing the circle in finally keeps a partial ring walkable by _FreeBuffers if a
                // WaveBuffer constructor throws midway.
                current.nextBuffer = _firstBuffer;
            }
        }
    }

    void _FreeBuffers()
    {
        _currentBuffer = null;
        if ( _firstBuffer != null )
        {
            WaveBuffer current;
            current = _firstBuffer;
            _firstBuffer = null;
            var first = current;
            // Walks the circle once from the first buffer and disposes each; the fields are
            // cleared first so the ring cannot be reused.
            do
            {
                var oldBuffer = current;
                current = current.nextBuffer;
                oldBuffer.Dispose();
            } while ( current!=first);
        }
    }

    void _SelectCurrentBuffer()
    {
        // The first call starts at _firstBuffer and later calls advance around the ring, so with 3
        // buffers the order is 1, 2, 3, 1 and so on.
        _currentBuffer = _currentBuffer == null ? _firstBuffer : _currentBuffer.nextBuffer;
        _currentBuffer.WaitForDone();
    }

    void _FinalArrayBufferFlush(CancellationToken token)
    {
        // Visits each buffer once and stops after the one whose next is the first; WaitForDone
        // returns at once for buffers not in the queue.
        for ( WaveBuffer curBuffer = _firstBuffer; !token.IsCancellationRequested; curBuffer = curBuffer.nextBuffer )
        {
            curBuffer.WaitForDone();
            if ( curBuffer.nextBuffer == _firstBuffer )
            {
                break;
            }
        }
    }
}

/// <summary>
/// Pairs a pinned header and a pinned byte block, both prepared for the device, with an event that
/// WriteToDevice resets and the device callback sets once the block has played.
/// </summary>
internal class WaveBuffer:IDisposable
{
    readonly IntPtr _mWaveOut;
    GCHandle _mBufferHandle;
    GCHandle _mHeaderHandle;
    GCHandle _mThisHandle;
    bool _inQueue;
    public WaveBuffer nextBuffer;
    readonly WaveHeader _mHeader = new WaveHeader();
    readonly ManualResetEvent _mEvent = new ManualResetEvent(false);

    public WaveBuffer(IntPtr waveOut, int size)
    {
        _mWaveOut = waveOut;
        _mHeaderHandle = GCHandle.Alloc(_mHeader, GCHandleType.Pinned);
        // A handle to this object is stored in the header's user data so the static callback can
        // find the buffer that owns the header.
        _mThisHandle = GCHandle.Alloc(this);
        _mHeader.UserData = (IntPtr)_mThisHandle;

        var buffer = new byte[size];
        _mBufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        _mHeader.DataBuffer = _mBufferHandle.AddrOfPinnedObject();
        _mHeader.BufferLength = size;

        MmHelper.ThrowIfError(WinmmNative.WaveOutPrepareHeader(_mWaveOut, _mHeader, Marshal.SizeOf(_mHeader)));
    }


    public int Size
    {
        get
        {
            return _mHeader.BufferLength;
        }
    }

    public IntPtr DataPointer
    {
        get
        {
            return _mHeader.DataBuffer;
        }
    }

    public void Dispose()
    {
        // DataBuffer serves as the prepared marker: it is zeroed after unpreparing, so a second
        // Dispose skips that step.
        if ( _mHeader.DataBuffer != IntPtr.Zero )
        {
            MmHelper.ThrowIfError(WinmmNative.WaveOutUnprepareHeader(_mWaveOut, _mHeader, Marshal.SizeOf(_mHeader)));

            _mHeaderHandle.Free();
            _mHeader.DataBuffer = IntPtr.Zero;
        }
        if ( _mThisHandle.IsAllocated )
        {
            _mThisHandle.Free();
        }
        _mEvent.Close();
        if ( _mBufferHandle.IsAllocated )
        {
            _mBufferHandle.Free();
        }
        GC.SuppressFinalize(this);
    }

    internal static void OnWaveOutDone(IntPtr hWaveOut, WaveMessage message, IntPtr instancePtr, WaveHeader wavhdr, IntPtr reserved)
    {
        if ( message == WaveMessage.WaveOutDone )
        {
            // Any failure here is swallowed so that nothing propagates back into the native
            // caller.
            try
            {
                ((WaveBuffer)((GCHandle)wavhdr.UserData).Target)._Done();
            }
            catch
            {
                //do nothing
            }
        }
    }

    ~WaveBuffer()
    {
        Dispose();
    }

    public bool WriteToDevice()
    {
        lock ( this )
        {
            _mEvent.Reset();
            // True only when the driver accepted the block; after a failed write, WaitForDone does
            // not block on this buffer.
            _inQueue = WinmmNative.WaveOutWrite(_mWaveOut, _mHeader, Marshal.SizeOf(_mHeader)) == MmResult.NoError;
            return _inQueue;
        }
    }

    public void WaitForDone()
    {
        if ( _inQueue )
        {
            _mEvent.WaitOne();
            _inQueue = false;
        }
    }

    public void _Done()
    {
        _mEvent.Set();
        _inQueue = false;
    }
}

internal class MmHelper
{
    public static void ThrowIfError(MmResult result)
    {
        // Turns any result other than NoError into an exception whose message is the result's
        // name.
        if ( result != MmResult.NoError )
        {
            throw new Exception(result.ToString());
        }
    }
}
