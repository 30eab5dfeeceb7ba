/*
 * Decodes compressed frames that arrive through a named shared input buffer and publishes the
 * decoded pictures through a named output buffer, using a native decoder reached through four
 * entry points. Run creates both buffers, whose names come from the session id, then creates the
 * native decoder state, and only then starts the worker thread. The worker reads a frame, pins it,
 * asks the native side for the header, sizes a reusable output array, and decodes into it after an
 * 8-byte width/height prefix. The single _decompressInfo struct is the state shared by every
 * native call. Dispose stops the thread before releasing the buffers and the decoder, so the
 * worker is gone before anything it uses is torn down.
 */
namespace VelriLor.Session
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Decoders.Windows.Format.NMjpeg;
    using IxviRo.Common;

    public class DominationSession : SessionBase
    {
        /// <summary>
        /// These three defaults are written into the struct before every decode, giving zero
        /// brightness and contrast and a gamma of 1.
        /// </summary>
        private const sbyte ContrastDefault = 0;
        private const sbyte BrightnessDefault = 0;
        private const double GammaDefault = 1;
        private ThreadWrapper _decoderThread;
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes of capacity for incoming compressed frames.
        /// </summary>
        private const int MaxInputBufferSize = 2 * 1024 * 1024;
        /// <summary>
        /// 3 * 1024 * 1024 = 3,145,728 bytes; a 1920x1080 frame decoded at 1.5 bytes per pixel
        /// needs 3,110,400 + 8 = 3,110,408 bytes, which fits.
        /// </summary>
        private const int MaxOutputBufferSize = 3 * 1024 * 1024;
        private SharedBuffer<byte[]> _inputSharedFrameBuffer;
        private SharedBuffer<byte[]> _outputSharedFrameBuffer;
        private readonly Guid _sessionId;
        /// <summary>
        /// Passed by ref to every native call; its pointer fields are only valid while the matching
        /// fixed blocks in DecoderFunc are open.
        /// </summary>
        private DomCx12DecompressStruct _decompressInfo;
        /// <summary>
        /// Reused from frame to frame and only ever grown by AllocInternalBuffer, never shrunk.
        /// </summary>
        private byte[] _outputBuffer;
        private readonly IMcLogger _logger;

        /// <summary>
        /// Cтруктура для параметров декомпрессии
        /// </summary>
        public struct DomCx12DecompressStruct
        {
            /// <summary>
            /// The struct is passed by ref to native code with sequential layout, so field order
            /// and field types define what the native side reads; reordering or retyping any field
            /// changes that layout.
            /// </summary>
            int _cinfo;
            /// <summary>
            /// Set for each frame to the pinned input array, together with datasize.
            /// </summary>
            public unsafe void* input_buf;
            /// <summary>
            /// размер входного буфера
            /// </summary>
            public int datasize;
            /// <summary>
            /// Points 8 bytes into the pinned _outputBuffer, just past the width and height prefix.
            /// </summary>
            public unsafe void* output_buf;
            /// <summary>
            /// image_width and image_height are filled in by the native header call and read right
            /// after it.
            /// </summary>
            public int image_width;
            public int image_height;
            public JColorSpace jpeg_color_space;
            public JColorSpace out_color_space;
            public double output_gamma;
            public sbyte brightness;
            public sbyte contrast;
            public int output_width;
            public int output_height;
            byte _smooth;
            /// <summary>
            /// Cleared to null before each decode.
            /// </summary>
            public unsafe int* gistogram;
            public unsafe byte* motionGraph;
        };

        /// <summary>
        /// The numeric values travel inside the struct to native code, so renumbering them changes
        /// their meaning there.
        /// </summary>
        public enum JColorSpace
        {
            JcsUnknown = 0,
            /* error/unspecified */
            JcsGrayscale = 1,
            /* monochrome */
            JcsRgb = 2,
            /* red/green/blue */
            JcsYuvh2V2 = 3,
            /* Y/U/V */
            JcsYuvh2V1 = 4,
            JcsIyuv = 5
        };

        private const string JpegLibName = "jpeglib.dll";

        /// <summary>
        /// Status convention as the callers check it: create, free and header treat a negative
        /// result as failure, while the output call treats any nonzero result as failure.
        /// </summary>
        [DllImport(JpegLibName, EntryPoint = "j_create")]
        private static extern int CreateDecompress(ref DomCx12DecompressStruct decompressInfo);

        [DllImport(JpegLibName, EntryPoint = "j_free")]
        private static extern int DestroyDecompress(ref DomCx12DecompressStruct decompressInfo);

        [DllImport(JpegLibName, EntryPoint = "j_header")]
        private static extern int ReadHeader(ref DomCx12DecompressStruct decompressInfo);

        [DllImport(JpegLibName, EntryPoint = "j_output")]
        private static extern int StartDecompress(ref DomCx12DecompressStruct decompressInfo);

        public DominationSession(Guid id)
        {
            _sessionId = id;
            // The logger is created under a fixed name and then fetched, so every session writes
            // to the same named log.
            AlrLogMgr.CreateLogger("DominationErrors");
            _logger = AlrLogMgr.GetLogger("DominationErrors");
        }

        /// <summary>
        /// Runs on the worker thread until cancellation. A failure while decoding one frame is
        /// logged and the loop moves on to the next frame. Interrupt or abort raised inside a frame
        /// is swallowed, so the loop goes back and checks the token. Exceptions thrown by the read
        /// itself fall to the outer handlers and end the thread.
        /// </summary>
        private void DecoderFunc(ThreadArgs threadArgs)
        {
            try
            {
                while (!threadArgs.CancellationToken.IsCancellationRequested)
                {
                    byte[] data;
                    // The returned count, not data.Length, becomes datasize, so only the bytes
                    // actually read are decoded.
                    var count = _inputSharedFrameBuffer.ReadBytes(out data, -1);
                    try
                    {
                        unsafe
                        {
                            // The pointer is only valid inside this block, so both native calls
                            // must finish before it closes.
                            fixed (byte* ptr = data)
                            {
                                _decompressInfo.input_buf = ptr;
                                _decompressInfo.datasize = count;

                                // прочитать заголовок картинки
                                if (ReadHeader(ref _decompressInfo) < 0)
                                {
                                    throw new Exception("5BE496C1-07B4-479D-8D90-04787D6DCAB9");
                                }

                                var width = _decompressInfo.image_width;
                                int height = _decompressInfo.image_height;
                                // Sizes the output for the colour space requested below; for
                                // example, 640x480 gives 307,200 + 153,600 + 8 = 460,808 bytes.
                                AllocInternalBuffer(width, height, JColorSpace.JcsYuvh2V2);

                                // Bytes 0 to 3 hold the width and bytes 4 to 7 hold the height, in
                                // BitConverter's machine byte order, ahead of the pixel data.
                                var buff_width = BitConverter.GetBytes(width);
                                Buffer.BlockCopy(buff_width, 0, _outputBuffer, 0, buff_width.Length);

                                var buff_height = BitConverter.GetBytes(height);
                                Buffer.BlockCopy(buff_height, 0, _outputBuffer, buff_width.Length, buff_width.Length);

                                fixed (byte* ptrOut = _outputBuffer)
                                {
                                    // Skips the 2 * 4 header bytes, so the decoder never
                                    // overwrites the width and height.
                                    _decompressInfo.output_buf = (byte*)ptrOut + 2 * 4;
                                    // The output is always requested in JcsYuvh2V2, and the buffer
                                    // was sized for that output colour space.
                                    _decompressInfo.out_color_space = JColorSpace.JcsYuvh2V2;
                                    _decompressInfo.brightness = BrightnessDefault;
                                    _decompressInfo.contrast = ContrastDefault;
                                    _decompressInfo.output_gamma = GammaDefault;
                                    _decompressInfo.gistogram = null;

                                    // декомпрессия
                                    if (StartDecompress(ref _decompressInfo) != 0)
                                    {
                                        throw new Exception("7EAA4DBC-5907-4B39-9A9C-9201F4892A31");
                                    }
                                }
                            }
                        }
                        // Writes the whole array, which can be larger than this frame needs
                        // because it never shrinks; after a 1920x1080 frame, a 640x480 frame is
                        // still sent as 3,110,408 bytes. The value 15000 is passed as the write
                        // wait.
                        _outputSharedFrameBuffer.WriteBytes(_outputBuffer, 0, _outputBuffer.Length, 15000);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception e)
                    {
                        // Per-frame failures are logged at info level, and the worker carries on.
                        _logger.LogInfoException(e, "5DFE4214-E34C-4777-93C2-3DDC55DE0D3D");
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                return;
            }

            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception e)
            {
                _logger.LogException(e, "B41FC099-DB87-47D9-8D7B-188D1207BCF6");
            }
        }

        /// <summary>
        /// The session id formatted with "N" is 32 hex digits without hyphens; the _r buffer is
        /// read and the _w buffer is written. The decoder must exist before the thread starts,
        /// because DecoderFunc uses _decompressInfo straight away. If creation fails, the buffers
        /// already made stay open until Dispose.
        /// </summary>
        public override void Run()
        {
            _inputSharedFrameBuffer = new SharedBuffer<byte[]>(string.Format("McInvokeSession_{0}_r", _sessionId.ToString("N")), SharedBufferDirection.Reading, MaxInputBufferSize);
            _outputSharedFrameBuffer = new SharedBuffer<byte[]>(string.Format("McInvokeSession_{0}_w", _sessionId.ToString("N")), SharedBufferDirection.Writing, MaxOutputBufferSize);
            if (CreateDecompress(ref _decompressInfo) < 0)
            {
                throw new Exception("Ошибка создания декодера");
            }

            _decoderThread = ThreadWrapper.Run(DecoderFunc, "DominSession", GardalorCommon.ThreadStackSize);
        }

        /// <summary>
        /// Stops the worker first so it no longer touches the buffers or the native state. It waits
        /// up to 15000 for the thread and carries on with cleanup even if the wait times out.
        /// </summary>
        public override void Dispose()
        {
            if (_decoderThread != null)
            {
                _decoderThread.InterruptAndStop();

                if (!_decoderThread.Join(15000))
                    _logger.LogError("Не удалось уничтожить поток сессии");
                _decoderThread = null;
            }

            if (_inputSharedFrameBuffer != null)
            {
                _inputSharedFrameBuffer.Dispose();
                _inputSharedFrameBuffer = null;
            }

            if (_outputSharedFrameBuffer != null)
            {
                _outputSharedFrameBuffer.Dispose();
                _outputSharedFrameBuffer = null;
            }

            // A failure to free the decoder is logged rather than thrown, so Dispose always
            // finishes and clears the output array.
            try
            {
                // удаление экземпляра
                if (DestroyDecompress(ref _decompressInfo) < 0)
                {
                    throw new Exception("Ошибка освобождения декодера");
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, "ZB9DCB69-AZ09-454E-867E-4718C2B89775");
            }
            _outputBuffer = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Bytes per pixel by colour space: RGB 4, YUV h2v2 and IYUV 1.5, h2v1 2, grayscale 1, any
        /// other 4, plus an 8-byte header. The arithmetic is done in long; for example, 40000x40000
        /// at 1.5 gives 2,400,000,008 bytes, which exceeds int.MaxValue and throws
        /// OverflowException.
        /// </summary>
        private void AllocInternalBuffer(int width, int height, JColorSpace colorSpace)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException("width", string.Format("{0}x{1}", width, height));
            }

            long bufferSize = (long)width * height;
            if (colorSpace == JColorSpace.JcsRgb)
            {
                bufferSize *= 4;
            }
            else if (colorSpace == JColorSpace.JcsYuvh2V2 ||
                    colorSpace == JColorSpace.JcsIyuv)
            {
                // Integer division rounds down for odd pixel counts: a 3x3 frame gives 9 + 4 = 13
                // bytes.
                bufferSize += (bufferSize / 2);
            }
            else if (colorSpace == JColorSpace.JcsYuvh2V1)
            {
                bufferSize *= 2;
            }
            else if (colorSpace == JColorSpace.JcsGrayscale)
            {
            }
            else
            {
                bufferSize *= 4;
            }

            // 2 *ints for header
            long totalSize = bufferSize + 2 * 4;
            if (totalSize > int.MaxValue)
            {
                throw new OverflowException(string.Format("{0}x{1}", width, height));
            }

            // Reallocates only when the current array is too small, which keeps the array at the
            // largest size needed so far.
            if (_outputBuffer == null || _outputBuffer.Length < totalSize)
                _outputBuffer = new byte[totalSize];
        }
    }
}
