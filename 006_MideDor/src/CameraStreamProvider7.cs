/*
 * Streams MPEG-4 from a camera whose video data port is discovered over HTTP before streaming
 * starts. The constructor stores the host part of the address. StartStreaming first sets the
 * shared port field to the web port, then replaces it with the data port that GetDataPort reads
 * from the camera. The static SetCameraSettings pushes resolution, compression and frame rate to
 * the camera's cgi-bin command pages, skipping each group whose camera-side setting is in use.
 * Every reply is only written to the log and never checked.
 */
using System;
using System.Threading;
using Basic.Utils;
using System.Net;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

public class CameraStreamProvider7 : Mpeg4StreamBase5
{
   public CameraStreamProvider7(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
   {
      // The host is kept in a field because GetDataPort builds its query URL from host and port.
      host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
   }

   protected override bool StartStreaming(CancellationToken cancellationToken)
   {
      // This order matters: GetDataPort reads port, so it must hold the HTTP port from the
      // address, "80" when none is given, before the query runs.
      port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
      // The queried data port overwrites the web port; int.Parse throws if the reply yields no
      // number.
      port = int.Parse(GetDataPort());
      return base.StartStreaming(cancellationToken);
   }

   protected override string GetDataPort()
   {
      string result = CameraHttpClient3.SendRequest(Credentials2, String.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", host, port));
      Logger.Log("Определение порта данных."+Environment.NewLine+"Запрос: "+ String.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", host, port)+Environment.NewLine+"Ответ: "+result);
      // Takes the value after "=" and trims single quotes around it; the result is the text that
      // StartStreaming parses as the port.
      return TextUtils.GetFieldValue(result, "=", new char[] { '\'' }, new char[] { '\'' });
   }

   /// <summary>
   /// Returning null gives the base class no alternate URL to fall back on.
   /// </summary>
   protected override string GetAlternateUrl()
   {
      return null;
   }

   /// <summary>
   /// Works only from the parameters passed in and does not need an instance, so it can run before
   /// a stream is created; it uses its own credentials, host and port.
   /// </summary>
   public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
   {
      NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
      string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
      int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

      //Смена резолюции
      if (!subParams.IsUsingCamResolutionSetting)
      {
         // The resolution code loses its first three characters and gets an "N" prefix; MJPEG goes
         // to the encoder page and MPEG-4 to the mpeg4 page, and other formats send no resolution
         // request.
         if (subParams.StreamFormat == VideoStreamFormats.MJpeg)//MJpeg=1
         {
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", address, port, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)));
            Logger.Log("Смена разрешения на Mjpeg: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", address, port, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)) + Environment.NewLine + "Ответ: " + html);   
         }
         else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)//Mpeg4=2
         {
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", address, port, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)));
            Logger.Log("Смена разрешения на Mpeg4: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", address, port, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)) + Environment.NewLine + "Ответ: " + html); 
         }
      }      

      //Смена уровня сжатия(компресии)
      if (!subParams.IsUsingCamCompressionSetting)
      {
         // The nonzero test keeps the integer division below from throwing DivideByZeroException.
         if (subParams.StreamFormat == VideoStreamFormats.MJpeg && subParams.CompressionLevel != 0)//MJpeg=1
         {
            // MJPEG quality is 10 divided by the compression level in integer math, e.g. level 3
            // gives 3 and level 10 gives 1; level 0 sends nothing.
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", address, port, 10 / subParams.CompressionLevel));
            Logger.Log("Смена компресии на Mjpeg: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", address, port, (10 / subParams.CompressionLevel)) + Environment.NewLine + "Ответ: " + html);   
         }
         else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)//Mpeg4=2
         {
            // Level maps to a quality word: 1 is HIGH, 2 to 4 MIDDLE, 5 to 7 LOW, and anything
            // else, including 0 and 8 and above, NONE; e.g. level 6 sends LOW.
            string sCompresslev = "";
            if (subParams.CompressionLevel == 1)
            {
               sCompresslev = "HIGH";
            }
            else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4)
            {
               sCompresslev = "MIDDLE";
            }
            else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
            {
               sCompresslev = "LOW";
            }
            else
            {
               sCompresslev = "NONE";
            }
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", address, port, sCompresslev));
            Logger.Log("Смена компресии на Mpeg4: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", address, port, sCompresslev) + Environment.NewLine + "Ответ: " + html); 
         }
         else if (subParams.StreamFormat == VideoStreamFormats.H264)//H264=3
         {
            // Same level mapping as MPEG-4, but the H264 quality goes to the encoder page.
            string sCompresslev = "";
            if (subParams.CompressionLevel == 1)
            {
               sCompresslev = "HIGH";
            }
            else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4)
            {
               sCompresslev = "MIDDLE";
            }
            else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
            {
               sCompresslev = "LOW";
            }
            else
            {
               sCompresslev = "NONE";
            }
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", address, port, sCompresslev));
            Logger.Log("Смена компресии на H264: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", address, port, sCompresslev) + Environment.NewLine + "Ответ: " + html);
         }
      }

      //Смена fps
      if (!subParams.IsUsingCamFrameRateSetting)
      {
         // Frame rate is sent only for MJPEG and MPEG-4; H264 gets no fps request.
         if (subParams.StreamFormat == VideoStreamFormats.MJpeg)//MJpeg=1
         {
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate));
            Logger.Log("Смена fps на Mjpeg: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + html);   
         }
         else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)//Mpeg4=2
         {
            string html = CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate));
            Logger.Log("Смена fps на Mpeg4: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + html);
         }
      }

      //Ставим скорость fps
      if (!subParams.IsUsingCamFrameRateSetting)
      {
         // Sends the same fps requests as the block above a second time, this time without
         // logging.
         if (subParams.StreamFormat == VideoStreamFormats.MJpeg)//MJpeg=1
         {
               CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate));
         }
         else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)//Mpeg4=2
         {
               CameraHttpClient3.SendRequest(cred, String.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate)); 
         }
      }
   }
}
