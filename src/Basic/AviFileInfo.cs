/*
 * Declares P/Invoke bindings to the native McLibav library, the AviFileInfo struct that one of
 * them fills, and the FrameReceivedHandler delegate. Open or OpenMemory yields a native handle,
 * which GetFileInfo, SeekNearestKeyframe, ReadNextVideoFrame and Close then take as their first
 * argument. Every binding except Initialize reports its result as an AviParser.Status return
 * value.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using Basic.IpDevices.Storage.ArchiveSource;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices;
using Basic.Parsing.ContentLevel;
using Basic.Data;
using Basic;
using Basic.Diagnostics;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Program;
using Gardalor.IpDevices.Audio;
using Basic.Audio;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.DataChannel;
using Basic.Exceptions;

namespace Basic
{
    /// <summary>
    /// GetFileInfo fills this through an out parameter, so the field order and types must match the
    /// native structure; C# structs use sequential layout by default.
    /// </summary>
    public struct AviFileInfo
    {
        public int FrameCount;

        public double Duration;
    }

    internal static class McLibavNative
    {
        private const string LibraryName = "McLibav";

        [DllImport(LibraryName, EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Initialize();

        /// <summary>
        /// CharSet.Ansi marshals fileName as a narrow string, so characters outside the system ANSI
        /// code page may not reach the library intact.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "avpOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status Open(string fileName, out IntPtr handle);

        [DllImport(LibraryName, EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status OpenMemory(IntPtr buffer, int size, out IntPtr handle);

        [DllImport(LibraryName, EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status Close(IntPtr handle);

        [DllImport(LibraryName, EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status GetFileInfo(IntPtr handle, out AviFileInfo info);

        [DllImport(LibraryName, EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status SeekNearestKeyframe(IntPtr handle, double position);

        /// <summary>
        /// The frame arrives as an unmanaged pointer and a byte count rather than a managed array,
        /// so it has to be copied, for example with Marshal.Copy, to get managed bytes.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
        public static extern AviParser.Status ReadNextVideoFrame(IntPtr handle, out IntPtr data, out int size, out double timestamp);
    }

    public delegate void FrameReceivedHandler(ByteDataChunk payload, bool isMarkerSet, double elapsedTimeMs);
}
