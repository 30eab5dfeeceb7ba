/*
 * Base class for providers that use a session. A subclass assigns Session and then calls this
 * Connect, which clears the SPS/PPS flag, runs the base connect and starts the session's stream.
 * ReceiveFrames gives the session a video handler and an audio handler. For video, the first chunk
 * after each Connect gets a built-in SPS/PPS prefix; each chunk is then split on H264 start codes
 * and its pieces go to FrameAssembler, with only the last one flagged true. Audio is G711-decoded,
 * wrapped as a raw frame, published and raised as a new audio frame. A null or empty chunk on
 * either path throws SubStreamException.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

public abstract class StreamProviderBase2 : RtpFrameProviderBase2
{
    #region Соединения

    /// <summary>
    /// Объект, с помощью которого осуществляется управление камерой
    /// </summary>
    protected CaldabexSession Session;

    /// <summary>
    /// Becomes true once the prefix has been added; Connect resets it, so each new connection gets
    /// the prefix again.
    /// </summary>
    bool _isH264Allow;

    /// <summary>
    /// Built with the RawG711UFrame granularity; its output is wrapped as RawG711AFrame.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    /// <summary>
    /// SPS и PPS H264, добавляемые перед первым видеофрагментом потока
    /// </summary>
    byte[] _beginSpsPps = {
                                  0x00, 0x00, 0x00, 0x01,
                                  0x67, 0x64, 0x00, 0x29, 0xAD, 0x84, 0x05, 0x45, 0x62, 0xB8, 0xAC, 0x54,
                                  0x74, 0x20, 0x2A, 0x2B, 0x15, 0xC5, 0x62, 0xA3, 0xA1, 0x01, 0x51, 0x58,
                                  0xAE, 0x2B, 0x15, 0x1D, 0x08, 0x0A, 0x8A, 0xC5, 0x71, 0x58, 0xA8, 0xE8,
                                  0x40, 0x54, 0x56, 0x2B, 0x8A, 0xC5, 0x47, 0x42, 0x02, 0xA2, 0xB1, 0x5C,
                                  0x56, 0x2A, 0x3A, 0x10, 0x24, 0x85, 0x21, 0x39, 0x3C, 0x9F, 0x27, 0xE4,
                                  0xFE, 0x4F, 0xC9, 0xF2, 0x79, 0xB9, 0xB3, 0x4D, 0x08, 0x12, 0x42, 0x90,
                                  0x9C, 0x9E, 0x4F, 0x93, 0xF2, 0x7F, 0x27, 0xE4, 0xF9, 0x3C, 0xDC, 0xD9,
                                  0xA6, 0xB4, 0x03, 0xC0, 0x11, 0x3F, 0x2A, 0x00, 0x00, 0x00, 0x01, 0x68,
                                  0xEE, 0x3C, 0xB0
                          };

    #endregion Соединения

    public StreamProviderBase2(
        ConnectionParameters conParams,
        SubStreamParameters subParams) :  base(conParams, subParams)
    {
    }

    /// <summary>
    /// Инициализирует соединение с камерой
    /// </summary>
    protected override bool Connect(CancellationToken ct)
    {
        // Reset before connecting, so the first video chunk of this connection gets the prefix.
        _isH264Allow = false;
        base.Connect(ct);

        // Throws a NullReferenceException if the subclass has not assigned Session before this
        // call.
        return Session.ConnectAndStartTheStream();
    }

    /// <summary>
    /// Разрывает соединение с камерой
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (Session != null)
            {
                Session.Stop();
                Session = null;
            }

        }
        catch (Exception)
        {
            // Session is cleared even when Stop fails, so a later Disconnect does not stop it
            // again; the exception is still rethrown.
            Session = null;
            throw;
        }
    }

    protected override void ReceiveFrames(CancellationToken ct)
    {

        // The call takes the video handler, the audio handler and the cancellation token, in that
        // order.
        Session.StartWatching(
            a =>
                  {
                      if (a == null || a.Length == 0)
                          throw new SubStreamException("Ошибка при обработке видео: достигнут конец потока данных");

                      if (!_isH264Allow)
                      {
                          // The prefix is joined to the front of only the first chunk, so the
                          // parameter sets come before the first picture data.
                          a = ByteArrayJoiner.Concat2(_beginSpsPps, a).ToArray();
                          _isH264Allow = true;
                      }

                      // Splits the buffer at H264 start codes; a buffer with no pieces is skipped.
                      var referencedFrameList = RtpPacketBuffer.UnpackBuffer(a, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));

                      //Отдаем пакеты на обработку
                      if (referencedFrameList.Count > 0)
                      {
                          // Every piece but the last goes with false. For three pieces, pieces 0
                          // and 1 get false and piece 2 gets true. Each call can update
                          // FrameTimestamp through ref.
                          for (int i = 0; i < referencedFrameList.Count - 1; i++)
                          {
                              FrameAssembler.PackAndMove(referencedFrameList[i], 0,
                                                                      referencedFrameList[i].Length, false, StreamId, ref FrameTimestamp);
                          }

                          FrameAssembler.PackAndMove(referencedFrameList[referencedFrameList.Count - 1], 0,
                                                                  referencedFrameList[referencedFrameList.Count - 1].Length, true, StreamId, ref FrameTimestamp);
                      }
            },

            a =>
                  {
                      if (a == null || a.Length == 0)
                          throw new SubStreamException("Ошибка при обработке аудио: достигнут конец потока данных");

                      // The decoded bytes, not the received G711 bytes, go into the frame.
                      byte[] decodedAudioData = AudioDecoder.Decode(a);

                      // Создаем ссылочный фрейм
                      var transformedFrame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decodedAudioData));
                      // The same frame object is published first and then raised as a new audio
                      // frame.
                      FrameProviderBase3.PublishRawFrame(transformedFrame);
                      base.Raise_NewAudioEncodedFrame(transformedFrame);
                  },
             ct
            );
    }

}
