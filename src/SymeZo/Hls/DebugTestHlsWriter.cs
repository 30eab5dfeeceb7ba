/*
 * Runs one of five manual checks of the HLS custom I/O and native muxing code, chosen by the
 * integer argument. Case 1 builds a CustomIoFabric with a result callback and a timestamp store.
 * It passes the fabric's native pointer and ANSI copies of both paths to Testff.SetAnsiString,
 * then disposes the fabric. Cases 2 to 5 each build one reader or writer with a zero native handle
 * and empty names and call its self-test inside a using block. Any other value of i does nothing.
 */
using System;
using System.Runtime.InteropServices;
using SymeZo.Hls.FFmpeg;
using SymeZo.Hls.FFmpeg.Interop;
using SymeZo.Hls.Utils;

namespace SymeZo.Hls
{
    [Obsolete("24.10.2014", false)]
    internal class DebugTestHlsWriter
    {
        internal static void DebugTest(string[] args, int i = 1)
        {
            // Both paths are read before the switch, so args needs at least two elements for every
            // value of i, even for cases that ignore them. A shorter array throws
            // IndexOutOfRangeException.
            var inputFilePath = args[0];
            var outputFilePath = args[1];
            // An empty array is passed to the memory-reader test in case 4, and nothing fills it.
            var inputFileArray = new byte[] { };

            switch (i)
            {
                case 1:
                    var debugCbInterface = new HlsResultTest();
                    var testDefFramesStorage = new HlsTimeStampStorage(30);
                    // The using block keeps the fabric alive for the whole native call and
                    // disposes it once the call returns or throws.
                    using (var memReader = new CustomIoFabric(debugCbInterface, outputFilePath, testDefFramesStorage))
                    {
                        TestInternalFfmpegApi(inputFilePath, outputFilePath, memReader);
                    }
                    break;
                case 2:
                    TestCustomIoFabric();
                    break;
                case 3:
                    TestCutomIoMemoryStreamWriter();
                    break;
                case 4:
                    TestCustomIoMemoryReader(inputFileArray);
                    break;
                case 5:
                    TestCustomIoFileStreamReader(inputFilePath);
                    break;
            }
        }

        private static void TestCustomIoMemoryReader(byte[] inputFileArray)
        {
            using (var reader = new CustomMemoryReader(IntPtr.Zero, null, inputFileArray, String.Empty))
            {
                reader.SelfTestRead();
            }
        }

        private static void TestCustomIoFileStreamReader(string inputFilePath)
        {
            using (var reader = new CustomIoFileStream(IntPtr.Zero, null, 0, inputFilePath, String.Empty))
            {
                reader.SelfTestRead();
            }
        }

        private static void TestCutomIoMemoryStreamWriter()
        {
            using (var writer = new CustomIoMemoryWriter(IntPtr.Zero, null, String.Empty, IoType.Misc))
            {
                writer.SelfTestWrite();
            }
        }

        private static void TestCustomIoFabric()
        {
            using (var customIoFabric = new CustomIoFabric(null, "balabla.m3u8", null))
            {
                customIoFabric.TestFabric();
            }
        }

        private static void TestInternalFfmpegApi(string inputFilePath, string outputFilePath, CustomIoFabric fabric)
        {
            IntPtr inputFilePathPtr = IntPtr.Zero;
            // The nested try/finally blocks free each unmanaged ANSI copy even if the second
            // allocation or the native call throws. FreeHGlobal ignores IntPtr.Zero, so a failed
            // allocation is covered too. The copies stay allocated until SetAnsiString returns.
            try
            {
                inputFilePathPtr = Marshal.StringToHGlobalAnsi(inputFilePath);
                IntPtr outputFilePathPtr = IntPtr.Zero;
                try
                {
                    outputFilePathPtr = Marshal.StringToHGlobalAnsi(outputFilePath);

                    var streamWriterPtr = fabric.GetCustomIoFabricPtr();
                    Testff.SetAnsiString(streamWriterPtr, inputFilePathPtr, outputFilePathPtr);
                }
                finally
                {
                    Marshal.FreeHGlobal(outputFilePathPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(inputFilePathPtr);
            }
        }
    }
}
