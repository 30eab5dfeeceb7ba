using System;
using System.Linq;
using Gardalor;
using Gardalor.Sound;
using Gardalor.Frames.Sound;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    public class Decoding097Tests
    {
        // Sound for a camera that takes G.726 at 32 kbit/s is encoded in portions of 80 bytes (20 ms); the camera's
        // G.726 decoding of the portions, in order, gives the tone back within the codec's error.
        [Fact]
        public void SoundForTheCameraIsEncodedToG726AndDecodedBack()
        {
            var pcm = new byte[480 * 2];
            for (var i = 0; i < 480; i++)
                BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * 1000 * i / 8000))).CopyTo(pcm, 2 * i);
            var encoder = new SoundEncoderFactory().CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec(32000, GBitOrder.BigEndian, 8000, 80));
            var decoder = new G726Decoder(new GFormat(8000, 32000, GBitOrder.BigEndian));
            decoder.Initialize();
            try
            {
                Assert.Equal(20, encoder.GetPortionLengthMs());
                var portions = encoder.Encode(new RawPCMFrame(pcm.ToReferencedBytes(), 8000, 16, 1, GBitOrder.LittleEndian));
                Assert.Equal(3, portions.Length);
                byte[] decoded = null;
                foreach (var portion in portions)
                {
                    var raw = Assert.IsType<RawG726Frame>(portion);
                    var frame = new G726Frame(raw.UndecodedRefData, 32000, GBitOrder.BigEndian);
                    frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
                    Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                    decoded = (byte[])frame.DecodedItem;
                    Assert.Equal(320, decoded.Length);
                }
                var error = Enumerable.Range(0, 160).Max(i => Math.Abs(BitConverter.ToInt16(decoded, 2 * i) - BitConverter.ToInt16(pcm, 640 + 2 * i)));
                Assert.InRange(error, 0, 600);
            }
            finally
            {
                decoder.ReleaseDecoder();
                encoder.Dispose();
            }
        }
    }
}
