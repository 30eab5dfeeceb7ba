/*
 * Opens an HTTP media stream that carries both MJPEG images and audio, and routes each finished
 * chunk to the video or the sound consumer. Before the base class opens the stream, OpenStream
 * forces port 80. When sound is enabled, it also asks the device for its audio sample rate and
 * stores the result in the shared G711U codec. ProcessChunk then hands audio chunks to the sound
 * source through that codec. GetMediaPath picks the stream URL path from the sub-stream type.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Basic.Utils;
using System.Net.Sockets;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic.Data;
using PanasonicCameraMjpegCgiConnector = HttpMediaStreamProviderBase;
using HttpRequestSender = CgiWebClient;

internal class AudioStreamProvider3 : PanasonicCameraMjpegCgiConnector
{
   /// <summary>
   /// One codec instance serves the whole connection; OpenStream sets its SampleRate before any
   /// audio chunk reaches PushPayload.
   /// </summary>
   private readonly G711UCodec _audioStream = new G711UCodec();
   public AudioStreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
   {
   }

   protected override bool OpenStream(CancellationToken cancellationToken)
   {
      // Set before base.OpenStream, so both the audio query below and the media request go to port
      // 80.
      ChangePortNumber(80);

      if (this.conParams.IsSoundOn)
      {
         HttpRequestSender audioClient = new CgiWebClient(false);
         CgiRequest2 audioUri = new CgiRequest2(this.ConParams, "/audio_get.htm");
         WebRequest audioRequest = WebRequestFactory.CreateWebRequest(audioUri);
         string result = audioClient.DownloadString(audioRequest, null, null, null);
         int sampleRate = 0;
         if (!string.IsNullOrEmpty(result))
         {
            // The lookbehind takes only the digits right after "samplerate=", e.g. "samplerate=1"
            // yields "1".
            Match match = Regex.Match(result, @"(?<=samplerate=)\d+");
            if (match.Success)
            {
               sampleRate = int.Parse(match.Value);
            }
         }
         // Only zero versus nonzero matters: a missing, empty or unmatched answer, or a parsed 0,
         // gives 8000, and any other number gives 16000.
         this._audioStream.SampleRate = sampleRate == 0 ? 8000 : 16000;
      }

      return base.OpenStream(cancellationToken);
   }

   //Срабатывает когда буфер содержит как минимум один полностью сформированный фрагмент (MJPEG или аудио)
   protected override void ProcessChunk(ByteDataChunk dataChunk, string responseStr, Dictionary<string, string> headerProperties)
   {
      // The image test runs first, so a response string that mentions both image and audio goes to
      // video; chunks matching neither are dropped.
      if (responseStr.IndexOf("image", StringComparison.InvariantCultureIgnoreCase) != -1)
      {
         videoSource.Submit(dataChunk, true, videoCodec);
      }
      //Контент(звук)
      else if (conParams.IsSoundOn && responseStr.IndexOf("audio", StringComparison.InvariantCultureIgnoreCase) != -1)
      {
         soundSource.PushPayload(dataChunk, _audioStream);
      }
   }

   /// <summary>
   /// Only Main selects stream1; every other stream type falls to stream2.
   /// </summary>
   protected override string GetMediaPath()
   {
      if (subParams.StreamType == Gardalor.StreamTypes.Main)
      {
         return "/live/stream1.cgi";
      }
      else
      {
         return "/live/stream2.cgi";
      }
   }
}
