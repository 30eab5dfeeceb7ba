/*
 * Wraps a native MPEG-4 decoder reached through Mpeg4DecoderInterop. Initialize hands the codec
 * init data to native code, which returns six handles; the class keeps them in fields, passes five
 * of them by address to each DecodeFrame call and passes all six to FreeMpeg4Decoder. Initialize
 * also works out the padded frame size in 8x8 blocks, and every decode method sizes its
 * coefficient, macroblock and plane buffers from that size. The decode methods differ in the mode
 * argument (1 or 2), in whether the flags byte reaches the packet, and in whether a frame payload
 * is filled. Initialize and Reset hold syncRoot, but the decode methods read the handle fields
 * without it, so Initialize must finish before decoding starts.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;
using CommonTools;

internal class Mpeg4Decoder : VideoDecoderBase, IDisposable
{
    /// <summary>
    /// Serialises Initialize and Reset so native handles are not freed and reassigned at the same
    /// time; the decode methods never take it.
    /// </summary>
    private readonly object syncRoot = new object();

    /// <summary>
    /// When set and the incoming packet has Flags equal to 1, TryDecodeFrameInto decodes into this
    /// array instead of the sink buffer or a new plane buffer.
    /// </summary>
    private byte[] referenceBuffer;
    /// <summary>
    /// Native handles stay zero until Initialize succeeds; after FreeMpeg4Decoder, Reset stores
    /// back whatever values native code wrote through their addresses.
    /// </summary>
    private nint decoderHandle = IntPtr.Zero;
    private nint frameInfoHandle = IntPtr.Zero;
    private nint streamHandle = IntPtr.Zero;
    private nint renderHandle = IntPtr.Zero;
    private nint bufferHandle = IntPtr.Zero;
    private nint workspaceHandle = IntPtr.Zero;

    private byte[] initData;
    /// <summary>
    /// Number of 8x8 blocks in the padded frame, and the length of the short coefficient array that
    /// each decode passes to native code.
    /// </summary>
    private int blockCount;
    /// <summary>
    /// Each decode allocates six bytes of macroblock data per macroblock counted here.
    /// </summary>
    private int macroblockCount;
    private bool isInitialized;
    /// <summary>
    /// Volatile so the decode calls, which run without the lock, see a change made on another
    /// thread; when true the packet-only overloads redirect to frame-producing ones and frames go
    /// through ProcessDecodedFrame.
    /// </summary>
    private volatile bool decodeToFrame;
    /// <summary>
    /// Target frame for the packet-only overloads when decodeToFrame redirects them, since they
    /// have no caller frame to fill.
    /// </summary>
    private DecodedFrame2 internalFrame;

    public override byte[] SpecInitData => initData;

    public override bool IsAvailable => isInitialized;

    private bool disposed;

    /// <summary>
    /// Frees native handles through Reset even if Dispose is never called.
    /// </summary>
    ~Mpeg4Decoder()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        // Reset has already released the native handles, so finalization is no longer needed.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stores data, frees any previous native decoder through Reset and then builds a new one from
    /// data; the handles are kept and isInitialized is set only when the native result is 0, so a
    /// failed call leaves the decoder unavailable. The native result code is returned unchanged.
    /// </summary>
    public override unsafe int Initialize(byte[] data)
    {
        lock (syncRoot)
        {
            initData = data;
            // Reset locks syncRoot again, which works because Monitor locks are reentrant on the
            // same thread.
            Reset();
            // Handles go into locals first so their addresses can be passed, and the fields change
            // only after success.
            var decoder = IntPtr.Zero;
            var frameInfo = IntPtr.Zero;
            var stream = IntPtr.Zero;
            var render = IntPtr.Zero;
            var buffer = IntPtr.Zero;
            var workspace = IntPtr.Zero;
            int result;
            unsafe
            {
                // Pins data so the GC cannot move it during the native call; an empty array pins
                // as a null pointer with length 0.
                fixed (byte* dataPointer = data)
                {
                    result = Mpeg4DecoderInterop.InitilizeMpeg4Decoder(
                               dataPointer,
                               (uint)data.Length,
                               &decoder,
                               &frameInfo,
                               &stream,
                               &render,
                               &buffer,
                               &workspace);
                }
            }

            if (result == 0)
            {
                sourceWidth = Mpeg4DecoderInterop.GetFrameWidth(&frameInfo);
                sourceHeight = Mpeg4DecoderInterop.GetFrameHeight(&frameInfo);
                // Width in 8x8 blocks, rounded up and then to an even count: sourceWidth 100 gives
                // 12, remainder 4 makes 13, and odd makes 14.
                width = sourceWidth >> 3;
                if (sourceWidth % 8 > 0)
                {
                    width++;
                }

                if (width % 2 > 0)
                {
                    width++;
                }

                // Height follows the same rule: sourceHeight 72 gives 9, with no remainder, and
                // odd makes 10.
                height = sourceHeight >> 3;
                if (sourceHeight % 8 > 0)
                {
                    height++;
                }

                if (height % 2 > 0)
                {
                    height++;
                }

                Mpeg4DecoderInterop.GetRenderBytesPerPixel(&render);
                // With the example sizes, 14 * 10 gives 140 blocks and 35 macroblocks.
                blockCount = width * height;
                // There are four 8x8 blocks per macroblock, which holds because width and height
                // are always kept even.
                macroblockCount = blockCount >> 2;
                // Handles are published to the fields only here, after success, and the decode
                // methods read them from these fields.
                decoderHandle = decoder;
                frameInfoHandle = frameInfo;
                streamHandle = stream;
                renderHandle = render;
                bufferHandle = buffer;
                workspaceHandle = workspace;
                isInitialized = true;
            }

            return result;
        }
    }

    /// <summary>
    /// Decodes one packet in mode 1, copies the native output into frame.Payload and fills the
    /// packet's macroblock data and strides; returns true only when DecodeFrame returns 0. The
    /// flags byte that native code writes is discarded here, while TryDecodeFrameRaw keeps it.
    /// </summary>
    public override unsafe bool TryDecodeFrame(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref DecodedFrame2 frame,
            ref EncodedPacket packet,
            FrameSize targetSize)
    {
        // Handles are copied into locals so their addresses can be taken without pinning this
        // object; values that native code writes through them are not stored back.
        var decoder = decoderHandle;
        var frameInfo = frameInfoHandle;
        var stream = streamHandle;
        var buffer = bufferHandle;
        var workspace = workspaceHandle;

        byte* output;
        uint outputLength;
        // Both sizes come from Initialize, so before a successful Initialize both arrays have
        // length 0.
        var coefficients = new short[blockCount];
        var macroblockData = new byte[macroblockCount * 6];
        byte[] planes = null;
        // The plane buffer comes from OutputSink when it supplies one; otherwise a new array of
        // (width * height * 3) >> 1 bytes is made, for example 14 * 10 * 3 / 2 = 210.
        if (OutputSink != null)
        {
            planes = OutputSink.GetBuffer();
        }


        if (planes == null)
        {
            planes = new byte[(width * height * 3) >> 1];
        }

        int result;
        // Every managed buffer is pinned for the native call; the input is pinned from
        // data.Offset, and &planes[0] throws if planes is empty.
        fixed (byte* flagsPointer = new byte[1])
        fixed (byte* inputPointer = &data.Buffer[data.Offset])
        fixed (byte* macroblockPointer = macroblockData)
        fixed (byte* planesPointer = &planes[0])
        fixed (short* coefficientsPointer = coefficients)
        {
            // Mode 1 is passed here and in TryDecodeFrameRaw; the packet-only overloads pass 2.
            result = Mpeg4DecoderInterop.DecodeFrame(
                    inputPointer,
                    (uint)data.Length,
                    &decoder,
                    &frameInfo,
                    &stream,
                    &buffer,
                    &workspace,
                    &output,
                    &outputLength,
                    1,
                    coefficientsPointer,
                    macroblockPointer,
                    planesPointer,
                    flagsPointer);
        }


        if (result == 0)
        {
            packet.MacroblockData = macroblockData;
            packet.LineStride = width;
            packet.PlaneStride = height;
            // Payload is reused when its length already matches outputLength, so a stream of
            // same-sized frames allocates it only once.
            if (frame.Payload == null
                || frame.Payload.Length != outputLength)
            {
                frame.Payload = new byte[outputLength];
            }

            // output points to memory held by native code, and copying it gives the frame its own
            // bytes.
            Marshal.Copy(
                    (IntPtr)output,
                    frame.Payload,
                    0,
                    frame.Payload.Length);
            // Size and DisplaySize use the unpadded pixel dimensions, while the packet strides use
            // the padded block counts.
            frame.Size = new FrameSize(
                    sourceWidth,
                    sourceHeight);
            frame.DisplaySize = new FrameSize(
                    sourceWidth,
                    sourceHeight);

            frame.PixelFormat = pixelFormat;
            if (decodeToFrame)
            {
                ProcessDecodedFrame(frame, ref packet);
            }
        }

        return result == 0;
    }

    /// <summary>
    /// The same mode-1 decode as TryDecodeFrame, except that the flags byte from native code is
    /// kept in packet.Flags.
    /// </summary>
    public override unsafe bool TryDecodeFrameRaw(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref DecodedFrame2 frame,
            ref EncodedPacket packet,
            FrameSize targetSize)
    {
        var decoder = decoderHandle;
        var frameInfo = frameInfoHandle;
        var stream = streamHandle;
        var buffer = bufferHandle;
        var workspace = workspaceHandle;

        byte* output;
        uint outputLength;
        var coefficients = new short[blockCount];
        byte[] macroblockData = null;
        byte[] planes = null;
        if (OutputSink != null)
        {
            planes = OutputSink.GetBuffer();
        }


        if (planes == null)
        {
            planes = new byte[(width * height * 3) >> 1];
        }

        // Kept in a named array, unlike the temporary in TryDecodeFrame, so its byte can be read
        // after the call.
        var flags = new byte[1];
        int result;
        fixed (byte* flagsPointer = flags)
        fixed (short* coefficientsPointer = coefficients)
        {
            macroblockData = new byte[macroblockCount * 6];
            fixed (byte* inputPointer = &data.Buffer[data.Offset])
            fixed (byte* macroblockPointer = macroblockData)
            fixed (byte* planesPointer = planes)
            {
                result = Mpeg4DecoderInterop.DecodeFrame(
                        inputPointer,
                        (uint)data.Length,
                        &decoder,
                        &frameInfo,
                        &stream,
                        &buffer,
                        &workspace,
                        &output,
                        &outputLength,
                        1,
                        coefficientsPointer,
                        macroblockPointer,
                        planesPointer,
                        flagsPointer);
            }
        }

        if (result == 0)
        {
            packet.MacroblockData = macroblockData;
            packet.LineStride = width;
            packet.PlaneStride = height;
            packet.Flags = flags[0];

            if (frame.Payload == null
                || frame.Payload.Length != outputLength)
            {
                frame.Payload = new byte[outputLength];
            }

            Marshal.Copy(
                    (IntPtr)output,
                    frame.Payload,
                    0,
                    frame.Payload.Length);
            frame.Size = new FrameSize(
                    sourceWidth,
                    sourceHeight);
            frame.DisplaySize = new FrameSize(
                    sourceWidth,
                    sourceHeight);

            frame.PixelFormat = pixelFormat;

            if (decodeToFrame)
            {
                ProcessDecodedFrame(frame, ref packet);
            }
        }

        if (result == 0)
        {
            return true;
        }


        return false;
    }


    /// <summary>
    /// Decodes in mode 2 and yields only macroblock data and strides, with no frame; when
    /// decodeToFrame is set it runs the frame overload into internalFrame instead.
    /// </summary>
    public override unsafe bool TryDecodeFrame(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref EncodedPacket packet)
    {
        if (decodeToFrame)
        {
            return TryDecodeFrame(
                    data,
                    ref requiredTypes,
                    ref internalFrame,
                    ref packet,
                    FrameSize.Empty);
        }

        var decoder = decoderHandle;
        var frameInfo = frameInfoHandle;
        var stream = streamHandle;
        var buffer = bufferHandle;
        var workspace = workspaceHandle;

        byte* output;
        uint outputLength;
        var coefficients = new short[blockCount];
        var macroblockData = new byte[macroblockCount * 6];
        byte[] planes = null;
        if (OutputSink != null)
        {
            planes = OutputSink.GetBuffer();
        }


        if (planes == null)
        {
            planes = new byte[(width * height * 3) >> 1];
        }

        int result;
        fixed (byte* flagsPointer = new byte[1])
        fixed (byte* inputPointer = &data.Buffer[data.Offset])
        fixed (byte* macroblockPointer = macroblockData)
        fixed (byte* planesPointer = &planes[0])
        fixed (short* coefficientsPointer = coefficients)
        {
            result = Mpeg4DecoderInterop.DecodeFrame(
                    inputPointer,
                    (uint)data.Length,
                    &decoder,
                    &frameInfo,
                    &stream,
                    &buffer,
                    &workspace,
                    &output,
                    &outputLength,
                    2,
                    coefficientsPointer,
                    macroblockPointer,
                    planesPointer,
                    flagsPointer);
        }


        if (result == 0)
        {
            packet.MacroblockData = macroblockData;
        }


        // Strides are set even when decoding fails, while MacroblockData is replaced only on
        // success.
        packet.LineStride = width;
        packet.PlaneStride = height;

        if (result == 0)
        {
            return true;
        }


        return false;
    }

    /// <summary>
    /// Mode-2 decode that also returns the flags byte; with decodeToFrame it routes to
    /// TryDecodeFrameRaw, so flags are still reported.
    /// </summary>
    public override unsafe bool TryDecodeFrameInto(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref EncodedPacket packet)
    {
        if (decodeToFrame)
        {
            return TryDecodeFrameRaw(
                    data,
                    ref requiredTypes,
                    ref internalFrame,
                    ref packet,
                    FrameSize.Empty);
        }

        var decoder = decoderHandle;
        var frameInfo = frameInfoHandle;
        var stream = streamHandle;
        var buffer = bufferHandle;
        var workspace = workspaceHandle;

        byte* output;
        uint outputLength;
        var coefficients = new short[blockCount];
        byte[] macroblockData = null;
        byte[] planes = null;
        if (OutputSink != null)
        {
            planes = OutputSink.GetBuffer();
        }


        if (planes == null)
        {
            planes = new byte[(width * height * 3) >> 1];
        }

        // packet.Flags still holds its incoming value here and is overwritten only after a
        // successful decode; the value 1 picks referenceBuffer over the buffer chosen above.
        if (packet.Flags == 1 && referenceBuffer != null)
        {
            planes = referenceBuffer;
        }

        var flags = new byte[1];
        int result;
        fixed (byte* flagsPointer = flags)
        fixed (short* coefficientsPointer = coefficients)
        {
            macroblockData = new byte[macroblockCount * 6];
            // Pinning planes as a whole array gives a null pointer for an empty array, where
            // &planes[0] in the other overloads throws.
            fixed (byte* inputPointer = &data.Buffer[data.Offset])
            fixed (byte* macroblockPointer = macroblockData)
            fixed (byte* planesPointer = planes)
            {
                result = Mpeg4DecoderInterop.DecodeFrame(
                        inputPointer,
                        (uint)data.Length,
                        &decoder,
                        &frameInfo,
                        &stream,
                        &buffer,
                        &workspace,
                        &output,
                        &outputLength,
                        2,
                        coefficientsPointer,
                        macroblockPointer,
                        planesPointer,
                        flagsPointer);
            }
        }

        if (result == 0)
        {
            packet.MacroblockData = macroblockData;
            packet.Flags = flags[0];
        }


        packet.LineStride = width;
        packet.PlaneStride = height;

        if (result == 0)
        {
            return true;
        }


        return false;
    }

    /// <summary>
    /// Frees native state only when initialized, stores back the handle values that
    /// FreeMpeg4Decoder wrote and clears isInitialized; a second call, or a call before Initialize,
    /// does nothing.
    /// </summary>
    public override unsafe void Reset()
    {
        lock (syncRoot)
        {
            if (isInitialized)
            {
                var decoder = decoderHandle;
                var frameInfo = frameInfoHandle;
                var stream = streamHandle;
                var render = renderHandle;
                var buffer = bufferHandle;
                var workspace = workspaceHandle;
                Mpeg4DecoderInterop.FreeMpeg4Decoder(
                        &decoder,
                        &frameInfo,
                        &stream,
                        &render,
                        &buffer,
                        &workspace);
                decoderHandle = decoder;
                frameInfoHandle = frameInfo;
                streamHandle = stream;
                renderHandle = render;
                bufferHandle = buffer;
                workspaceHandle = workspace;
                isInitialized = false;
            }
        }
    }

    /// <summary>
    /// Runs Reset once for both Dispose and the finalizer; an exception from freeing is logged and
    /// swallowed, so disposed is still set and later calls skip the work.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            try
            {
                Reset();
            }
            catch (Exception exception)
            {
                ErrorLog.Write(
                        exception,
                        "Ошибка в очистке ресурсов Mpeg4 декодера. Попробуйте для данного потока использовать альтернативный декодер");
            }

            disposed = true;
        }
    }
}
