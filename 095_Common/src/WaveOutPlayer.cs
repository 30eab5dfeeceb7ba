using System;
using System.Threading;

using Gardalor.Sound;
using Gardalor.Util;
using Common.Windows;

/// <summary>
/// Збуфер с воможностью хранения и воспроизведения любого объёма звука
/// </summary>
public class WaveOutPlayer : ISoundPlayer
{
    private readonly Int32 msa_pvt_bufferCount;
    private readonly BufferFillEventHandler msa_pvt_fillProc;
    private msa_ResizableWaveOutBufferItem msa_pvt_headBuffer;
    private msa_ResizableWaveOutBufferItem msa_pvt_curBuffer;
    private volatile Boolean msa_pvt_stopControl;
    private Thread msa_pvt_thread;
    private Int32 msa_pvt_bufferSize;

    private readonly object msa_pvt_access = new object();

    /// <summary>
    /// Kept in a field so the delegate stays alive while winmm still calls it. A delegate passed
    /// only as a temporary could be collected.
    /// </summary>
    private readonly WinmmNative.WaveOutCallback msa_pvt_callback = new WinmmNative.WaveOutCallback(msa_ResizableWaveOutBufferItem.msa_smth_BufferDone);

    public WaveOutPlayer(WaveFormat format, Int32 bufferSize, Int32 bufferCount, BufferFillEventHandler fillProc)
    {
        this.msa_pvt_fillProc = fillProc;
        this.Format = format;
        this.msa_pvt_bufferSize = bufferSize;
        this.msa_pvt_bufferCount = bufferCount;
    }

    public static Int32 DeviceCount
    {
        get
        {
            return WinmmNative.GetWaveOutDeviceCount();
        }
    }

    public Boolean Initialize()
    {
        try
        {
            const Int32 CALLBACK_FUNCTION = 0x30000;
            // -1 is the wave mapper, which lets the system pick the output device.
            // CALLBACK_FUNCTION routes completion messages to msa_pvt_callback.
            Int32 waveMapperDevice = -1;

            MmResultChecker.ThrowIfFailed(WinmmNative.waveOutOpen(out this.msa_pvt_hWaveOut, (IntPtr)waveMapperDevice, this.Format, this.msa_pvt_callback, IntPtr.Zero, CALLBACK_FUNCTION));
        }
        catch (Exception ex)
        {
            // Failure is logged and reported as false rather than thrown.
            ErrorLogger.LogError(ex, "Ошибка инициализации waveOut");
            return false;
        }
        return true;
    }

    public Int32 Volume
    {
        get
        {
            if (this.msa_pvt_hWaveOut == IntPtr.Zero)
            {
                return 0;
            }
            Int32 volume;
            MmResultChecker.ThrowIfFailed(WinmmNative.GetWaveOutVolume(this.msa_pvt_hWaveOut, out volume));
            // Only the low word, one channel, is read. Example: 32767 gives 32767 * 100 / 65535 =
            // 49.
            return ((volume & 0xFFFF) * 100) / 0xFFFF;
        }

        set
        {
            if (this.msa_pvt_hWaveOut == IntPtr.Zero)
            {
                return;
            }
            // Scales percent to 0..0xFFFF and writes the result to both halves, one per channel.
            // Example: 50 gives 32767, sent as 0x7FFF7FFF.
            Int32 volume = (value * 0xFFFF) / 100;
            MmResultChecker.ThrowIfFailed(WinmmNative.SetWaveOutVolume(this.msa_pvt_hWaveOut, volume << 16 | volume));
        }
    }

    #region Public members

    /// <summary>
    /// The WaveFormat of this WaveOut device
    /// </summary>
    public WaveFormat Format { get; private set; }

    public Int32 BufferSize
    {
        get
        {
            return this.msa_pvt_bufferSize;
        }
        private set
        {
            this.msa_pvt_bufferSize = value;
        }
    }

    public void Play()
    {
        // Cleared before the thread starts, so an earlier stop does not end the new loop at once.
        this.msa_pvt_stopControl = false;
        this.msa_pvt_thread = ThreadUtils.CreateThread(this.msa_pvt_imth_ThreadBody, "Sound play thread");
        this.msa_pvt_thread.Start();
    }

    public void Dispose()
    {
        if (this.msa_pvt_hWaveOut == IntPtr.Zero)
        {
            return;
        }
        try
        {
            this.SyncStop();
            MmResultChecker.ThrowIfFailed(WinmmNative.CloseWaveOut(this.msa_pvt_hWaveOut));
        }
        finally
        {
            this.msa_pvt_hWaveOut = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Resets the device, which returns queued buffers as done and so unblocks the playback thread.
    /// It then asks the thread to stop without waiting for it.
    /// </summary>
    public void AsyncStop()
    {
        lock (this.msa_pvt_access)
        {
            if (this.msa_pvt_hWaveOut != IntPtr.Zero)
            {
                MmResultChecker.ThrowIfFailed(WinmmNative.ResetWaveOut(this.msa_pvt_hWaveOut));
            }
            this.msa_pvt_stopControl = true;
        }
    }

    public void SyncStop()
    {
        if (this.msa_pvt_thread == null)
        {
            return;
        }
        lock (this.msa_pvt_access)
        {
            if (this.msa_pvt_hWaveOut != IntPtr.Zero)
            {
                MmResultChecker.ThrowIfFailed(WinmmNative.ResetWaveOut(this.msa_pvt_hWaveOut));
            }
            this.msa_pvt_stopControl = true;
        }
        // Waits for the thread to unqueue and release its buffers. Dispose relies on this before
        // closing the device.
        if (this.msa_pvt_thread.IsAlive)
        {
            this.msa_pvt_thread.Join();
        }
        this.msa_pvt_thread = null;
    }

    ~WaveOutPlayer()
    {
        this.Dispose();
    }
    #endregion Public members

    #region Private members

    private IntPtr msa_pvt_hWaveOut = IntPtr.Zero;

    private void msa_pvt_imth_ThreadBody()
    {
        try
        {
            this.msa_pvt_imth_UpdateBuffers(this.BufferSize, this.msa_pvt_bufferCount);
            while (!this.msa_pvt_stopControl)
            {
                // Blocks until the next buffer in the ring has finished playing. Only then does
                // the fill callback write into its pinned memory.
                this.msa_pvt_imth_MoveToNextBuffer();
                this.msa_pvt_fillProc(this.msa_pvt_curBuffer.DataPointer, this.msa_pvt_curBuffer.Size);
                // The flag is checked again under the lock the stop methods use, so no buffer is
                // queued after a reset.
                lock (this.msa_pvt_access)
                {
                    if (this.msa_pvt_stopControl)
                    {
                        break;
                    }
                    this.msa_pvt_curBuffer.TryQueueBuffer();
                }
            }
            this.msa_pvt_imth_UnqueueAllBuffers();
            this.msa_pvt_imth_ReleaseBuffers();
        }
        catch (ThreadAbortException)
        {
            //Kill без сообщения
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, string.Empty);
            this.msa_pvt_imth_UnqueueAllBuffers();
            this.msa_pvt_imth_ReleaseBuffers();
        }
    }

    private void msa_pvt_imth_UpdateBuffers(Int32 bufferSize, Int32 bufferCount)
    {
        msa_pvt_imth_ReleaseBuffers();
        // Builds bufferCount items linked in a ring. A count of zero or less leaves no buffers.
        if (bufferCount <= 0)
        {
            return;
        }
        this.msa_pvt_headBuffer = new msa_ResizableWaveOutBufferItem(this.msa_pvt_hWaveOut, bufferSize);
        msa_ResizableWaveOutBufferItem curBuffer = this.msa_pvt_headBuffer;
        try
        {
            for (var i = 1; i < bufferCount; i++)
            {
                var nextBuffer = new msa_ResizableWaveOutBufferItem(this.msa_pvt_hWaveOut, bufferSize);
                curBuffer.nextBuffer = nextBuffer;
                curBuffer = nextBuffer;
            }
        }
        finally
        {
            // Closes the ring even if an allocation throws. The release loop stops on returning to
            // head, so it always ends.
            curBuffer.nextBuffer = this.msa_pvt_headBuffer;
        }
    }

    private void msa_pvt_imth_ReleaseBuffers()
    {
        this.msa_pvt_curBuffer = null;
        if (this.msa_pvt_headBuffer == null)
        {
            return;
        }
        msa_ResizableWaveOutBufferItem head = this.msa_pvt_headBuffer;
        this.msa_pvt_headBuffer = null;
        msa_ResizableWaveOutBufferItem next = head;
        do
        {
            // The next link is read before the item is disposed.
            msa_ResizableWaveOutBufferItem curr = next.nextBuffer;
            next.Dispose();
            next = curr;
        }
        while (next != head);
    }

    private void msa_pvt_imth_MoveToNextBuffer()
    {
        // Starts at head on the first call, then walks the ring.
        this.msa_pvt_curBuffer = (this.msa_pvt_curBuffer == null) ? this.msa_pvt_headBuffer : this.msa_pvt_curBuffer.nextBuffer;
        this.msa_pvt_curBuffer.WaitForCompletion();
    }

    private void msa_pvt_imth_UnqueueAllBuffers()
    {
        msa_ResizableWaveOutBufferItem b = this.msa_pvt_headBuffer;
        if (b == null)
        {
            return;
        }
        do
        {
            b.WaitForCompletion();
            b = b.nextBuffer;
        }
        while (b != this.msa_pvt_headBuffer);
    }
    #endregion Private members
}
