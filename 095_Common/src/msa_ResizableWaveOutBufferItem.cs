using System;
using System.Runtime.InteropServices;
using System.Threading;

using Common.Windows;

/// <summary>
/// Буфер звука
/// </summary>
internal class msa_ResizableWaveOutBufferItem : IDisposable
{
    private readonly IntPtr hWaveOut;

    private GCHandle gcHandle1;

    private GCHandle gcHandle2;

    private Boolean isQueued = false;

    /// <summary>
    /// Следующий буфер в списке
    /// </summary>
    public msa_ResizableWaveOutBufferItem nextBuffer;

    private readonly WaveHeader headerVariable = new WaveHeader();

    private readonly ManualResetEvent onUnqueueEvent = new ManualResetEvent(false);

    /// <summary>
    /// Буфер для проигрывания с длиной не больше bufferSize
    /// </summary>
    public msa_ResizableWaveOutBufferItem(IntPtr hWaveOut, Int32 bufferSize)
    {
        this.hWaveOut = hWaveOut;
        // The header is pinned so the address winmm keeps stays valid. UserData carries a handle
        // to this item for the callback.
        gcHandle1 = GCHandle.Alloc(this.headerVariable, GCHandleType.Pinned);
        this.headerVariable.UserData = (IntPtr)GCHandle.Alloc(this);
        Byte[] lpData = new Byte[bufferSize];
        // The sample array is pinned for the same reason. Size never exceeds bufferSize.
        gcHandle2 = GCHandle.Alloc(lpData, GCHandleType.Pinned);
        this.headerVariable.DataPointer = gcHandle2.AddrOfPinnedObject();
        this.headerVariable.BufferLength = bufferSize;
        // A header must be prepared before it can be written to the device.
        MmResultChecker.ThrowIfFailed(WinmmNative.PrepareWaveHeader(hWaveOut, this.headerVariable, Marshal.SizeOf(this.headerVariable)));
    }

    /// <summary>
    /// Размер буфера
    /// </summary>
    public Int32 Size
    {
        get
        {
            return this.headerVariable.BufferLength;
        }
    }

    /// <summary>
    /// Хэндл на данные буфера
    /// </summary>
    public IntPtr DataPointer
    {
        get
        {
            return this.headerVariable.DataPointer;
        }
    }

    /// <summary>
    /// Освободить ресурсы
    /// </summary>
    public void Dispose()
    {
        // A zero DataPointer marks the header as already unprepared, so a repeated Dispose skips
        // the native call.
        if (this.headerVariable.DataPointer != IntPtr.Zero)
        {
            MmResultChecker.ThrowIfFailed(WinmmNative.UnprepareWaveHeader(this.hWaveOut, this.headerVariable, Marshal.SizeOf(this.headerVariable)));
            this.gcHandle1.Free();
            ((GCHandle)this.headerVariable.UserData).Free();
            this.headerVariable.DataPointer = IntPtr.Zero;
        }
        this.onUnqueueEvent.Close();
        if (gcHandle2.IsAllocated)
        {
            gcHandle2.Free();
        }
        GC.SuppressFinalize(this);
    }

    internal static void msa_smth_BufferDone(IntPtr hWaveOut, Win32Native.Winmm.WaveMessage uMsg, IntPtr dwInstance, WaveHeader wavhdr, IntPtr lParam)
    {
        // Only completion messages are handled. Exceptions are swallowed so none escape into the
        // winmm callback.
        if (uMsg == Win32Native.Winmm.WaveMessage.WaveOutDone)
        {
            try
            {
                ((msa_ResizableWaveOutBufferItem)((GCHandle)wavhdr.UserData).Target).imth_WaveOutDone();
            }
            catch
            {
            }
        }
    }

    ~msa_ResizableWaveOutBufferItem()
    {
        Dispose();
    }

    /// <summary>
    /// Поставить буфер в очередь воспроизведения
    /// </summary>
    public Boolean TryQueueBuffer()
    {
        lock (this)
        {
            this.onUnqueueEvent.Reset();
            this.isQueued = true;
            Boolean written = WinmmNative.WriteWaveHeader(this.hWaveOut, this.headerVariable, Marshal.SizeOf(this.headerVariable)) == Win32Native.Winmm.MmResult.NoError;
            // The event is set again when the write fails, so waiting on a buffer that was
            // never queued returns at once.
            if (!written)
            {
                this.isQueued = false;
                this.onUnqueueEvent.Set();
            }
            return written;
        }
    }

    /// <summary>
    /// Дождаться обработки буфера объекта
    /// </summary>
    public void WaitForCompletion()
    {
        if (this.isQueued)
        {
            this.onUnqueueEvent.WaitOne();
            this.isQueued = false;
        }
    }

    /// <summary>
    /// Called from the winmm callback through msa_smth_BufferDone.
    /// </summary>
    public void imth_WaveOutDone()
    {
        this.onUnqueueEvent.Set();
        this.isQueued = false;
    }
}
