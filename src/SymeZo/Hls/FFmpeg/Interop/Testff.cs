/*
 * Test helpers: one native entry point that takes a factory pointer and two ANSI string pointers,
 * a fixed 16-byte sample buffer, and a loader that reads a whole file into an array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    internal static class Testff
    {
        /// <summary>
        /// The library is loaded by this name when SetAnsiString is first called.
        /// </summary>
        private const String DllName = "libFFmpegHls.dll";
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAnsiString(IntPtr fabricPtr, IntPtr inputFileName, IntPtr outputFileName);


        /// <summary>
        /// Returns a new 16-byte array whose two leading and two trailing bytes differ from the
        /// twelve filler bytes between them.
        /// </summary>
        public static byte[] GetBytesFake()
        {
            byte[] bytes = new byte[16];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i == 0 || i == 1)
                {
                    bytes[i] = 0x0D;
                    continue;
                }

                if (i == bytes.Length - 1 || i == bytes.Length - 2)
                {
                    bytes[i] = 0x73;
                    continue;
                }

                bytes[i] = 0x08;
            }
            return bytes;
        }

        public static byte[] GetBytesFromFile(string fullFilePath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(fullFilePath);
                // Sized from the length at open time; if the file yields fewer bytes, the rest
                // stay zero and the full array is still returned.
                byte[] bytes = new byte[fileStream.Length];
                // A single Read may return fewer bytes than requested, so reads repeat until the buffer is full.
                int total = 0;
                int read;
                while (total < bytes.Length && (read = fileStream.Read(bytes, total, bytes.Length - total)) > 0)
                {
                    total += read;
                }
                return bytes;
            }
            finally
            {
                // fileStream stays null when OpenRead throws, so there is nothing to close.
                if (fileStream!=null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
        }
    }
}
