/*
 * Wraps a native decode call that hands back Y, U and V planes plus an id as unmanaged pointers.
 * Initialize frees any buffers from an earlier call, decodes the given data into new ones and, on
 * success, records the frame size and its size in 8-pixel blocks. Reset frees the native buffers
 * again, and Dispose or the finalizer runs Reset once. Initialize and Reset share m_lock and the
 * bIsFrameDataAvailable flag, which is true exactly while the four pointers hold memory from a
 * successful decode.
 */
using System;
using QuabeTec.PlatformInvoke;

class IppH264Decoder : ExtendableDecoderBase, IDisposable
{
    /// <summary>
    /// Chosen once at construction and passed to every native decode made by Initialize.
    /// </summary>
    private readonly IppDeinterlacingMethod m_IPP_DEINT_METHOD;
    private bool bIsFrameDataAvailable;
    private bool disposed;
    private byte[] rgb;
    /// <summary>
    /// Set together by Initialize: blockCount is block width times block height, and
    /// quarterBlockCount is a quarter of it rounded down.
    /// </summary>
    private int blockCount;
    private int quarterBlockCount;
    public override bool IsAvailable
    {
        get { return bIsFrameDataAvailable; }
    }

    public override byte[] SpecInitData
    {
        get { return rgb; }
    }

    private IntPtr y = IntPtr.Zero;
    private IntPtr u = IntPtr.Zero;
    private IntPtr v = IntPtr.Zero;
    private IntPtr vid = IntPtr.Zero;
    private readonly object m_lock = new object();



    public IppH264Decoder(IppDeinterlacingMethod deint_METHOD = IppDeinterlacingMethod.IPP_FIELD_INTERLEAVING_AVG)
    {
        m_IPP_DEINT_METHOD = deint_METHOD;
    }

    public override unsafe int Initialize(byte[] h264NAL)
    {
        lock (m_lock)
        {
            // The input array is kept and exposed through SpecInitData even when the decode below
            // fails.
            rgb = h264NAL;
            // Frees the buffers of a previous Initialize before the native call overwrites the
            // pointers; Monitor locks are re-entrant, so Reset taking m_lock again here does not
            // deadlock.
            Reset();

            IntPtr Y = IntPtr.Zero;
            IntPtr U = IntPtr.Zero;
            IntPtr V = IntPtr.Zero;
            IntPtr VId = IntPtr.Zero;

            int ret;
            fixed (byte* src = h264NAL)
            {
                ret = IppNative.DecodeH264NAL(src, (uint)h264NAL.Length, &Y, &U, &V, &VId, m_IPP_DEINT_METHOD);
            }

            if (ret == 0)
            {
                orgWidth = IppNative.GetYuvWidth(&U);
                sourceHeight = IppNative.GetYuvHeight(&U);
                // Size in 8-pixel blocks: a partial block rounds up, otherwise an odd count is
                // made even, e.g. 1000 → 125 → 126, 1001 → 125 + 1 = 126, but 1009 → 126 + 1 = 127
                // stays odd.
                width = orgWidth >> 3;
                if (orgWidth % 8 > 0)
                    width++;
                else if (width % 2 > 0)
                    width++;
                height = sourceHeight >> 3;
                if (sourceHeight % 8 > 0)
                    height++;
                else if (height % 2 > 0)
                    height++;
                blockCount = width * height;
                quarterBlockCount = blockCount >> 2;
                // Pointers are stored and the flag set only on success, so after a failed decode
                // Reset has nothing to free.
                y = Y;
                u = U;
                v = V;
                vid = VId;
                bIsFrameDataAvailable = true;
            }
            return ret;
        }
    }

    /// <summary>
    /// Разрушение экземпляра класса
    /// </summary>
    ~IppH264Decoder()
    {
        Dispose(false);
    }

    public override unsafe void Reset()
    {
        lock (m_lock)
        {
            if (bIsFrameDataAvailable)
            {
                {
                    // The address of a field cannot be taken without pinning the object, so the
                    // pointers go through locals and whatever FreeMemory writes back is copied
                    // into the fields.
                    IntPtr tmp_y = y;
                    IntPtr tmp_u = u;
                    IntPtr tmp_v = v;
                    IntPtr tmp_id = vid;
                    IppNative.FreeMemory(&tmp_y, &tmp_u, &tmp_v, &tmp_id);
                    y = tmp_y;
                    u = tmp_u;
                    v = tmp_v;
                    vid = tmp_id;
                    bIsFrameDataAvailable = false;
                }
            }
        }
    }

    public void Dispose() // имплементируем для поддержки интерфейса IDisposable
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag lets cleanup run once; both the Dispose and the finalizer path do the same
    /// work, and an exception from Reset is logged instead of thrown, so the finalizer does not
    /// throw.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            try
            {
                Reset();
            }
            catch (Exception e)
            {
                ErrorLog.LogException(e, "Ошибка в очистке ресурсов альтернативноего H264 декодера. Попробуйте выбрать основной декодер для данного потока.");
            }
            disposed = true;
        }
    }

    /// <summary>
    /// Decodes from byte offset start using the remaining length of H264NAL. Width and height come
    /// back through pinned one-element arrays, and w and h are changed only when the native call
    /// returns 0.
    /// </summary>
    private unsafe int DecodeH264NAL(byte[] H264NAL, int start, ref int w, ref int h)
    {
        IntPtr Y = y;
        int[] w1 = new int[1];
        int[] h1 = new int[1];
        int ret;
        fixed (byte* src = H264NAL)
        {
            fixed (int* w2 = w1, h2 = h1)
            {
                ret = IppNative.DecodeNextH264NAL(src + start, (uint)(H264NAL.Length - start), &Y, w2, h2);
            }
        }

        if (ret == 0)
        {
            w = w1[0];
            h = h1[0];
        }
        return ret;
    }
}
