/*
 * Declares the shared-memory abstractions used to move data between processes, plus cdecl P/Invoke
 * bindings to the native AAC library. A factory opens a named reader or writer with a mode, a
 * buffer size and a buffer count. Writers either copy bytes or hand out a chunk of a given length,
 * and readers return chunks by integer key. Chunks can be sliced and report their info. The native
 * calls follow a handle pattern: an init call returns an IntPtr that the getframe and finalize
 * calls then take.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.Sound;

interface ISharedMemoryFactory
{
    ISharedMemoryReader OpenReader(string name, SharedMemoryFileMode mode, int bufferSize, int bufferCount);
    ISharedMemoryWriter OpenWriter(string name, SharedMemoryFileMode mode, int bufferSize, int bufferCount);
}

interface ISharedMemoryReader : IDisposable
{
    IMemoryChunk ReadChunk(int key, CancellationToken ct);
    bool TryReadChunk(out IMemoryChunk chunk);
}

interface ISharedMemoryWriter : IDisposable
{
    void Write(byte[] data, int offset, int length, int key, CancellationToken ct);
    /// <summary>
    /// Unlike the first overload, this one copies nothing and returns a chunk of the requested
    /// length for the caller to fill.
    /// </summary>
    IMemoryChunk Write(int length, int key, CancellationToken ct);
}

interface IMemoryChunk : IDisposable, IReferencedData
{
    ChunkInfo GetInfo();

    IMemoryChunk Slice(int count);
}

public static class IppAacNative
{
    private const string Module = "ippAACDecoder";

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init(AACFormat format);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern void decoder_config_to_format(AACFormat format, Int32 configData);

    /// <summary>
    /// decoder_parse_rtp takes no decoder handle and reports an offset and a size through its out
    /// parameters.
    /// </summary>
    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 decoder_parse_rtp(IntPtr inBuffer, Int32 inSize, out Int32 outOffset, out Int32 outSize, AACSDPFields aacSdp);

    /// <summary>
    /// The decoded output arrives as a native pointer and length rather than a managed array, so
    /// callers must copy it into managed memory themselves.
    /// </summary>
    [DllImport(Module, EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr handle, IntPtr inBuffer, Int32 inBufferSize, out IntPtr outBuffer, out Int32 outBufferSize);

    [DllImport(Module, EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr handle);

    /// <summary>
    /// EncoderGetFrame takes no input length, so the inFramesize reported here is the only input
    /// size this encoder API exposes.
    /// </summary>
    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr encoder_init(AACFormat format, out Int32 inFramesize);

    [DllImport(Module, EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderGetFrame(IntPtr handle, IntPtr inBuffer, out IntPtr outBuffer, out Int32 outBufferSize);

    [DllImport(Module, EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderFinalize(IntPtr handle);
}
