/*
 * Streams a camera's audio over HTTP. The constructor builds the stream URL, and StartStream opens
 * a VdgStreamReceiver, which it keeps in VideoClient. PlaybackLoop then starts receiving with two
 * callbacks: OnAudioHeader stores each audio header, and OnAudioData reads that stored header to
 * pick a sample rate and codec for each chunk it passes to the AudioFrameDispatcher. PlaybackLoop
 * needs StartStream to have run first, because it uses the receiver that StartStream creates.
 */
using System;
using System.Threading;
using Basic;
using Basic.Collections;
using Basic.Data;
using Basic.Exceptions;
using Basic.Frames;
using Gardalor.Frames.Sound;
using Basic.Utils;
using MideDor.DevCon.Vidigi.Basic.Video;

namespace MideDor
{
    public class MacroscopFrameStream : CameraStreamBase
    {
        private AudioFrameDispatcher soundSource;
        protected VdgStreamReceiver VideoClient; // Класс поддержки медиаканала
        protected ExtendedFrameHeader AudioHeader; // Заголовок аудиоданных


        public MacroscopFrameStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Ip, conParams.Address);
            _kuSsGUixflv8faQWPtOXR8iEayb = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

            auxiliaryText = @"/GetStream.cgi?Audio=0";

            ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, _kuSsGUixflv8faQWPtOXR8iEayb, auxiliaryText);
        }

      

        override protected bool StartStream(CancellationToken token)
        {
            // The two branches differ only in VdgStreamType, and audio is requested only when
            // sound is on. The result of Connect becomes the start result.
            if (conParams.IsSoundOn)
            {
                VideoClient = new VdgStreamReceiver(credentials, ipAddress, _kuSsGUixflv8faQWPtOXR8iEayb, ContentBase, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[1] { 0x04 });
            }
            else
            {
                VideoClient = new VdgStreamReceiver(credentials, ipAddress, _kuSsGUixflv8faQWPtOXR8iEayb, ContentBase, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[1] { 0x04 });
            }
            return VideoClient.Connect();
        }

        override protected void StopStream()
        {
            try
            {
                if (VideoClient != null)
                {
                    VideoClient.Disconnect();
                    VideoClient = null;
                }
            }
            catch (System.Exception)
            {
                // VideoClient is cleared even when Disconnect throws, so a later StopStream won't
                // call Disconnect on that receiver again. The exception still reaches the caller.
                VideoClient = null;
                throw;
            }
        }


        protected override void PlaybackLoop(CancellationToken token)
        {
            // Each call makes a new dispatcher and wires its handler before receiving starts, so
            // the handler is in place before any chunk reaches the dispatcher. The first and
            // fourth callbacks are null, so only audio headers and audio data are handled.
            soundSource = new AudioFrameDispatcher(memoryManager);

            soundSource._D1WCAGcpn7Ft5eN5ap8xlrpxk4J += _hJeKqP3JEJbW52vbeC6O7T2ch50;

            VideoClient.StartReceiving(null, OnAudioData, OnAudioHeader, null, token);
        }

        private void OnAudioData(ByteDataChunk chunk)
        {
            // Depends on a header stored earlier by OnAudioHeader. Its Temperature code maps to
            // hertz, e.g. ucAudioRate._22_5K gives 22050, and any other code throws
            // ParsingException.
            int cn = AudioHeader.Temperature;
            switch ((ucAudioRate)cn)
            {
                case ucAudioRate._8K:
                    cn = 8000;
                    break;
                case ucAudioRate._16K:
                    cn = 16000;
                    break;
                case ucAudioRate._22_5K:
                    cn = 22050;
                    break;
                case ucAudioRate._32K:
                    cn = 32000;
                    break;
                case ucAudioRate._44_1K:
                    cn = 44100;
                    break;
                case ucAudioRate._48K:
                    cn = 48000;
                    break;
                default:
                    throw new ParsingException("Неизвестная частота дискретизации");
            }

            // Contrast picks the codec. 0x01 builds a PcmSoundFormat and 0x05 an ImaAdpcmCodec,
            // both from the rate above plus Exposure and Sharpness, and 0x02 builds a G711UCodec.
            // 0x04 and any other value throw UnsupportedException.
            if (AudioHeader.Contrast == 0x01)
            {
                soundSource._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(chunk, new PcmSoundFormat(cn, AudioHeader.Exposure, AudioHeader.Sharpness, GBitOrder.LittleEndian));
                return;
            }
            else if (AudioHeader.Contrast == 0x04)
            { // MSADPCM
                throw new UnsupportedException("Кодек MSADPCM не реализован");
            }
            else if (AudioHeader.Contrast == 0x05)
            {
                soundSource._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(chunk, new ImaAdpcmCodec(cn, GBitOrder.LittleEndian, AudioHeader.Exposure, AudioHeader.Sharpness));
                return;
            }
            else if (AudioHeader.Contrast == 0x0002)
            { // MuLAW
                soundSource._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(chunk, new G711UCodec());
                return;
            }
            else
            {
                throw new UnsupportedException("Неизвестный тип аудиокодека: " + AudioHeader.Contrast);
            }
        }


        private void OnAudioHeader(ByteDataChunk chunk)
        {
            // Null or empty chunks are ignored, so the previous header stays in use for later
            // data.
            if (chunk == null || chunk.Length <= 0) return;
            AudioHeader = new ExtendedFrameHeader(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        }

     
    }

}
