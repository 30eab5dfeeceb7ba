/*
 * Wraps a native AVI reader handle, opened either from a file path or from a pinned managed byte
 * range, and exposes duration, codec, sequential video frame reads and keyframe seeking. The
 * static constructor initializes the native library before any instance exists. Each Open overload
 * obtains a handle, and the private constructor then reads the file info. ReadFrame appends each
 * native frame to one shared buffer and hands back the same TimedChunk object every call. Dispose
 * closes the handle and releases any pin.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel.AviParser;
using Basic.Parsing.ContentLevel.AviParser.Exceptions;
using Basic.Parsing;
using Basic.Parsing.ContentLevel;
using Gardalor;


public class AviFile : IDisposable, ArchiveReadSession
{
    private IntPtr _handle;
    /// <summary>
    /// Set only by the byte-array Open, so only memory-backed instances hold a pin that Dispose
    /// must free.
    /// </summary>
    private GCHandle? _pinnedBuffer;

    public double Duration
    {
        get { return _duration; }
        private set { _duration = value; }
    }


    public VideoCodec Codec
    {
        get
        {
            // Native codec id 28 maps to H264, 13 to MPEG-4, and any other id to None.
            if (_codecId == 28)
                return VideoCodec.AvCodecIdH264;

            if (_codecId == 13)
                return VideoCodec.AvCodecIdMpeg4;

            return VideoCodec.AvCodecIdNone;
        }
    }

    private double _duration;
    private int _codecId;

    /// <summary>
    /// Runs once per AppDomain, before the first Open, so every native call sees an initialized
    /// library.
    /// </summary>
    static AviFile()
    {
        NativeAvi.AvpInitialize();
    }

    private readonly TimedChunk _frame = new TimedChunk();
    private readonly ByteStreamBuffer _buffer = new ByteStreamBuffer(10);

    private AviFile(IntPtr handle)
    {
        _handle = handle;

        ReadFileInfo();
    }

    private void ReadFileInfo()
    {
        AviFileInfo info;
        if ((Status)NativeAvi.AvpGetFileInfo(_handle, out info) != Status.Success)
            throw new OpenFileFailedException();

        Duration = info.Duration;
        _codecId = info.CodecId;
    }




    /// <summary>
    /// On end of file the out frame is null. Otherwise it is the shared _frame instance,
    /// overwritten by the next call, so callers must use it before reading again.
    /// </summary>
    public ReadFrameStatus ReadFrame(out TimedChunk frame)
    {
        frame = null;

        IntPtr iFrameData;
        int iDataLength;
        double iTimeMs;
        if (NativeAvi.AvpReadNextVideoFrame(_handle, out iFrameData, out iDataLength, out iTimeMs) == Status.EndOfFile)
            return ReadFrameStatus.EndOfFile;

        _buffer.Append(iFrameData, iDataLength);


        _frame.Chunk = _buffer.GetChunk();
        _frame.Duration = TimeSpan.FromMilliseconds(iTimeMs);

        frame = _frame;
        return ReadFrameStatus.Success;
    }

    public void SkipContent(TimeSpan position)
    {
        var ms = position.TotalMilliseconds;
        // The position is passed to the native seek in milliseconds, for example 2.5 s becomes
        // 2500.
        var status = NativeAvi.AvpSeekNearestKeyframe(_handle, ms);

        if (status == Status.WrongSearhTime)
            throw new WrongSearchTimeException();

        if (status == Status.SeekingFailed)
            throw new SeekingFailedException();

        if (status == Status.EndOfFile)
            throw new EndOfFileException();
    }

    public static AviFile Open(string filename)
    {
        if (filename == null)
            throw new ArgumentNullException("filename");

        IntPtr ptrOnFile;
        if ((Status)NativeAvi.AvpOpen(filename, out ptrOnFile) != Status.Success)
            throw new OpenFileFailedException();

        return new AviFile(ptrOnFile);
    }

    public static AviFile Open(IReferencedBytes fileReferencedBytes)
    {
        if (fileReferencedBytes == null)
            throw new ArgumentNullException("fileReferencedBytes");

        return Open(fileReferencedBytes.Buffer, fileReferencedBytes.Offset, fileReferencedBytes.Length);
    }

    public static AviFile Open(byte[] bytes, int offset, int length)
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");

        var gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        IntPtr nalPtr;
        // The offset is added to the pinned array's base address, so native reading starts at
        // bytes[offset].
        if ((Status)NativeAvi.AvpOpenMemory(gcHandle.AddrOfPinnedObject() + offset, length, out nalPtr) != Status.Success)
        {
            // Unpins the array when opening fails, since no AviFile will exist to free it in
            // Dispose.
            gcHandle.Free();
            throw new OpenFileFailedException();
        }

        // The pin is kept after a successful open because the native reader was given a raw
        // address into the array, which must not move until Dispose.
        return new AviFile(nalPtr) { _pinnedBuffer = gcHandle };
    }

    public void Dispose()
    {
        // Zeroing the handle and clearing the pin makes repeated Dispose calls do nothing further.
        if (_handle != IntPtr.Zero)
        {
            NativeAvi.AvpClose(_handle);
            _handle = IntPtr.Zero;
        }

        if (_pinnedBuffer.HasValue)
        {
            _pinnedBuffer.Value.Free();
            _pinnedBuffer = null;
        }
    }
}
