using System;
using System.Runtime.InteropServices;

namespace Common.Windows.Win32Native.Winmm
{
    /// <summary>The winmm.dll wave output calls the sound player makes.</summary>
    internal static class WinmmNative
    {
        private const string Winmm = "winmm.dll";

        /// <summary>The driver's callback for a wave output device (waveOutProc).</summary>
        public delegate void WaveOutProc(IntPtr hWaveOut, WaveMessage message, IntPtr instance, WaveHeader header, IntPtr reserved);

        [DllImport(Winmm, EntryPoint = "waveOutGetNumDevs")]
        public static extern int WaveOutGetNumDevs();

        [DllImport(Winmm)]
        public static extern MmResult waveOutOpen(out IntPtr hWaveOut, IntPtr deviceId, WaveFormat format, WaveOutProc callback, IntPtr instance, int flags);

        [DllImport(Winmm, EntryPoint = "waveOutClose")]
        public static extern MmResult WaveOutClose(IntPtr hWaveOut);

        [DllImport(Winmm, EntryPoint = "waveOutReset")]
        public static extern MmResult WaveOutReset(IntPtr hWaveOut);

        [DllImport(Winmm, EntryPoint = "waveOutGetVolume")]
        public static extern MmResult WaveOutGetVolume(IntPtr hWaveOut, out int volume);

        [DllImport(Winmm, EntryPoint = "waveOutSetVolume")]
        public static extern MmResult WaveOutSetVolume(IntPtr hWaveOut, int volume);

        [DllImport(Winmm, EntryPoint = "waveOutPrepareHeader")]
        public static extern MmResult WaveOutPrepareHeader(IntPtr hWaveOut, WaveHeader header, int size);

        [DllImport(Winmm, EntryPoint = "waveOutUnprepareHeader")]
        public static extern MmResult WaveOutUnprepareHeader(IntPtr hWaveOut, WaveHeader header, int size);

        [DllImport(Winmm, EntryPoint = "waveOutWrite")]
        public static extern MmResult WaveOutWrite(IntPtr hWaveOut, WaveHeader header, int size);
    }

    /// <summary>A buffer handed to the wave output device (WAVEHDR), in this field order.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class WaveHeader
    {
        public IntPtr DataBuffer;
        public int BufferLength;
        public int BytesRecorded;
        public IntPtr UserData;
        public int Flags;
        public int Loops;
        public IntPtr Next;
        public IntPtr Reserved;
    }

    /// <summary>The messages of a wave output device's callback.</summary>
    internal enum WaveMessage
    {
        WaveOutOpen = 0x3BB,
        WaveOutClose = 0x3BC,
        WaveOutDone = 0x3BD
    }

    /// <summary>The result of a winmm call (MMRESULT): NoError or the error's number.</summary>
    internal enum MmResult
    {
        NoError = 0,
        Error = 1,
        BadDeviceId = 2,
        NotEnabled = 3,
        Allocated = 4,
        InvalidHandle = 5,
        NoDriver = 6,
        NoMem = 7,
        NotSupported = 8,
        InvalidParam = 11,
        WaveBadFormat = 32,
        WaveStillPlaying = 33,
        WaveUnprepared = 34
    }
}
