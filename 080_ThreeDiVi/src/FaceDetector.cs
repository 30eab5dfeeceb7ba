/*
 * Wraps one native capturer handle created from a config file and runs face detection on 24-bit
 * frames. DetectFaces repacks padded rows into a tight buffer when needed and pins it for the
 * native call. It then copies the returned records into managed DetectedFace values, and the whole
 * call runs under detectLock. Dispose, also reached from the finalizer, releases the capturer
 * once.
 */
using System;
using System.Runtime.InteropServices;
using FaceRecognition.Server.ThreeDiVi;

internal class ThreeDiViFaceDetector : IDisposable
{
    private readonly IntPtr capturer;
    private readonly Object detectLock = new Object();
    /// <summary>
    /// Reused between calls for repacked rows; replaced only when a larger frame needs more room.
    /// </summary>
    private byte[] rowBuffer = new byte[0];

    bool disposed;

    public ThreeDiViFaceDetector(string configFile)
    {
        uint rc = NativeMethods.ThreediviCreateCapturer(configFile, out capturer);
        if (rc != 0) throw new ThreeDiViException(string.Format("Ошибка при создании детектора лица. ErrorCode:{0}", rc));
    }

    ~ThreeDiViFaceDetector()
    {
        Dispose();
    }

    public DetectedFace[] DetectFaces(byte[] image, int width, int height, int stride, bool isStillImage)
    {
        lock (detectLock)
        {
            byte[] buffer;
            // Three bytes per pixel with no padding. For width 641 this is 1923, while a
            // 4-byte-aligned bitmap stride would be 1924, so the rows get copied.
            int stride24bit = ((width * 24) / 8);
            // When the strides are equal, the caller's array is passed to native code directly
            // with no copy.
            if (stride == stride24bit) buffer = image;
            else
            {
                int arLen = stride24bit * height;
                // The buffer only grows and is shared between calls, so this copy is guarded by
                // detectLock.
                if (rowBuffer.Length < arLen) rowBuffer = new byte[arLen];
                buffer = rowBuffer;
                // Copies the first stride24bit bytes of each source row and drops the padding at
                // the end of each row.
                for (int i = 0; i < height; i++) Buffer.BlockCopy(image, i * stride, buffer, i * stride24bit, stride24bit);
            }

            // Pinning stops the GC from moving the array while native code reads from its address.
            GCHandle pinHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                IntPtr pinPtr = pinHandle.AddrOfPinnedObject();

                IntPtr ptrBlizko;
                int faceCount;

                uint rc;
                // Monitor locks are re-entrant, so this inner lock on detectLock is taken at once
                // by the thread that already holds it.
                lock (detectLock) 
                    rc = NativeMethods.ThreediviAnalyse(capturer, pinPtr, width, height, out ptrBlizko, out faceCount, isStillImage);
                if (rc != 0) throw new ThreeDiViException(string.Format("Ошибка при детектировании лиц. ErrorCode:{0}", rc));
            
                DetectedFace[] lptResult = new DetectedFace[faceCount];
            
                int size = Marshal.SizeOf<DetectedFace>();
                // Records are read at consecutive offsets of the packed struct size, starting at
                // the pointer the SDK returned.
                for (int i = 0; i < faceCount; i++) lptResult[i] = Marshal.PtrToStructure<DetectedFace>(ptrBlizko + i * size);

                return lptResult;
            }
            finally
            {
                pinHandle.Free();
            }
        }
    }

    #region IDisposable Members

    public void Dispose()
    {

        // The flag turns repeated Dispose calls and the later finalizer call into no-ops, so the
        // capturer is released only once.
        if (this.disposed) return;

        disposed = true;

        NativeMethods.ThreediviRemoveCapturer(this.capturer);

        GC.SuppressFinalize(this);

    }

    #endregion IDisposable Members
}
