/*
 * Shared base for the native speech-codec decoders, whose subclasses only supply CodecInit to set
 * decoderHandle. Initialize must run before Decode; it releases any open handle and reopens it
 * under _freeLocker, and ReleaseDecoder closes it under the same lock. Decode pins the input,
 * calls the native decoder and copies its PCM output into a new byte array.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using QuabeTec.PlatformInvoke;
using Gardalor.Metadata;

namespace Gardalor.Sound {
    //внешне интерфейс код g726 декодера должен совпадать с кодом декодера g.711
    abstract class GStandartDecoder : SoundDecoder {
        protected GFormat format;

        protected abstract void CodecInit();

        public GStandartDecoder(GFormat format) {
            this.format = format;
        }

        ~GStandartDecoder() {
            ReleaseDecoder();
        }

        /// <summary>
        /// Monitor locks are reentrant, so Initialize can call ReleaseDecoder while already holding
        /// this lock.
        /// </summary>
        object _freeLocker = new object();
        
        protected IntPtr decoderHandle = IntPtr.Zero;

        public override void Initialize() {
            lock (_freeLocker) {
                if (decoderHandle != IntPtr.Zero)
                    ReleaseDecoder();

                CodecInit();
            }
        }

        public GFormat Format {
            get { return format; }
        }

        public unsafe bool Decode(IReferencedBytes input, out object output) {
            bool result;
            output = null;

            // Taking the address of input.Buffer[input.Offset] throws IndexOutOfRangeException
            // when Offset is past the last element; the array stays pinned only while the native
            // call runs. Decode takes no lock, and on failure output stays null.
            fixed (byte* dataPC = &input.Buffer[input.Offset]) {

                IntPtr dataPtr = (IntPtr)dataPC;
                IntPtr ptrToResults;
                Int32 bufferSize;

                //Обращаемся к функции декодирования
                //G729/3/2 -> PCM
                result = (SpeechCodecNative.DecoderGetFrame(decoderHandle, dataPtr, input.Length, out ptrToResults, out bufferSize) == 0);
                if (result) {
                    output = new byte[bufferSize];
                    //Извлекаем результат пребразования
                    Marshal.Copy(ptrToResults, (byte[])output, 0, bufferSize);
                }

                return result;
            }
        }

        public override void ReleaseDecoder() {
            lock (_freeLocker) {
                if (decoderHandle != IntPtr.Zero) {
                    SpeechCodecNative.DecoderFinalize(decoderHandle);
                    decoderHandle = IntPtr.Zero;
                }
            }
        }
    }
}
