/*
 * Receives JPEG pictures from the camera over HTTP and forwards each part whose MIME type mentions
 * image, and separately pushes resolution, compression and frame-rate settings to the camera by
 * CGI commands. SetCameraSettings is static and works only from the connection and sub-stream
 * parameters, sending one logged command for each setting not left to the camera. GetRequestUri
 * builds the stream URL from the same parameters.
 */
using System;
using System.Collections.Generic;
using Basic.Protocols.Http;
using Basic.Data;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class MobotixJpegStream : HttpImageTransport
{
    public MobotixJpegStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // Parts are split only by their Content-Length.
        StreamPreambleWriter.SetHttpParserMode(HttpParserMode.ContentLengthOnly);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Each of the three blocks runs only when its matching camera-setting flag is off, so any
        // subset of the commands may be sent.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            var request = String.Format("/control/control?set&section=general&size={0}", resolution);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + request);

            // The call blocks until the reply arrives; the reply is only logged, not inspected.
            var answer = CgiCommandHelper.ExecuteCgiCommand(conParams, request);

            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + answer);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Levels map to reduced_mode: range minimum up to 3 gives -1, 4 to 6 gives 0, 7 to the
            // range maximum gives 1, and a level outside all bands keeps 0. Example: level 5 sends
            // reduced_mode=0.
            var resolution = 0;

            if (subParams.CompressionLevel >= subParams.CompressionRange.MinValue && subParams.CompressionLevel < 4)
            {
                resolution = -1;
            }
            else if (subParams.CompressionLevel >= 4 && subParams.CompressionLevel < 7)
            {
                resolution = 0;
            }
            else if (subParams.CompressionLevel >= 7 && subParams.CompressionLevel <= subParams.CompressionRange.MaxValue)
            {
                resolution = 1;
            }
            var request = String.Format("/control/control?set&section=general&reduced_mode={0}", resolution);
            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);

            var answer = CgiCommandHelper.ExecuteCgiCommand(conParams, request);

            Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + answer);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // Two zeros are appended to the rate, so 25 becomes framerate100=2500, the rate times
            // 100.
            var request = String.Format("/control/control?set&section=general&framerate100={0}00", subParams.LiveFrameRate);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);

            var answer = CgiCommandHelper.ExecuteCgiCommand(conParams, request);

            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + answer);
        }
    }

    protected override string GetRequestUri()
    {
        var fps = GetFrameRateString();
        // Example: a Preview stream with rate 15 not left to the camera yields
        // ...needlength&fps=15&preview, plus &size= when the resolution is not left to the camera.
        var request = String.Format("/control/faststream.jpg?stream=full&needlength{0}", fps);

        if (subParams.StreamType == StreamTypes.Preview)
        {
            request += "&preview";
        }

        if (!subParams.IsUsingCamResolutionSetting)
        {
            var reduced = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

            request += String.Format("&size={0}", reduced);
        }
        return request;
    }


    protected override void ProcessMessage(ByteDataChunk body, string mime, Dictionary<string, string> headerTags)
    {
        // Parts whose MIME type lacks "image" are silently ignored.
        if (mime.Contains("image"))
        {
            FrameDispatcher2.Dispatch(body, true, newImgCallback);
        }
    }



    #region Вспомогательные методы
    /// <summary>
    /// When the camera keeps its own frame rate, fps=0 goes into the query instead of the
    /// configured rate.
    /// </summary>
    private string GetFrameRateString()
    {
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            return String.Format("&fps={0}", subParams.LiveFrameRate);
        }
        else
        {
            return "&fps=0";
        }
    }
    #endregion

}
