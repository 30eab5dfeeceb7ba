/*
 * Pulls a multipart JPEG stream from the camera and can push resolution, compression and frame
 * rate to the camera over CGI. SetCameraSettings is called from the plugin's device-parameter hook
 * for JPEG sub-streams. Each setting is sent only when the sub-stream is not set to use the
 * camera's own value. GetRequestPath builds the stream URL with the same frame-rate rule.
 * ProcessChunk passes image parts to the frame extractor, which reports frames through
 * FrameCallback.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Protocols.Http;

public class JpegStream : MultipartStreamBase
{
    public JpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        MultipartBoundary.SetMode(
            HttpParserMode.Regular);
    }

    /// <summary>
    /// Sends up to three separate CGI requests, one per setting, and logs each request and its
    /// response. If a request throws, the settings after it are not sent.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolutionText = ResolutionFormatter.Format(subParams.VideoResolution);
            string reslutionQuery = string.Format("/control/control?set&section=general&size={0}", resolutionText);

            Logger.Info("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " +
                                                                      reslutionQuery);

            string response = CgiCommandClient.ExecuteCgiCommand(conParams, reslutionQuery);
            Logger.Info("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " +
                                                                      response);
        }
        
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Maps the level onto three modes: [min, 4) gives -1, [4, 7) gives 0 and [7, max]
            // gives 1. A level outside the range keeps 0. Example: level 8 with range 1..10 gives
            // reduced_mode=1.
            int compressionValue = 0;

            if (4 > subParams.CompressionLevel && subParams.CompressionLevel >= subParams.CompressionRange.MinValue)
            {
                compressionValue = -1;
            }
            else if (7 > subParams.CompressionLevel && subParams.CompressionLevel >= 4)
            {
                compressionValue = 0;
            }
            else if (subParams.CompressionRange.MaxValue >= subParams.CompressionLevel && subParams.CompressionLevel >= 7)
            {
                compressionValue = 1;
            }

            string reslutionQuery = string.Format("/control/control?set&section=general&reduced_mode={0}",
                compressionValue);

            Logger.Info("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " +
                                                                      reslutionQuery);

            string response = CgiCommandClient.ExecuteCgiCommand(conParams, reslutionQuery);
            Logger.Info("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " +
                                                                      response);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The literal 00 after the value scales it by 100 as text, so a live frame rate of 12
            // is sent as framerate100=1200.
            string frameRateQuery = string.Format("/control/control?set&section=general&framerate100={0}00",
                subParams.LiveFrameRate);
            Logger.Info("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " +
                                                                      frameRateQuery);

            string response = CgiCommandClient.ExecuteCgiCommand(conParams, frameRateQuery);
            Logger.Info("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " +
                                                                      response);
        }
    }

    /// <summary>
    /// Builds the stream URL with the fps part from GetFrameRateQuery and appends a preview flag
    /// for preview sub-streams. For example, a preview stream at 10 fps ends with
    /// &amp;fps=10&amp;preview.
    /// </summary>
    protected override string GetRequestPath()
    {
        string frameRate = GetFrameRateQuery();
        string imageUrl = string.Format("/control/faststream.jpg?stream=full&needlength{0}", frameRate);
        if (subParams.StreamType == StreamTypes.Preview)
        {
            imageUrl += "&preview";
        }

        return imageUrl;
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string imageHeader,
        Dictionary<string, string> headers)
    {
        // Only parts whose content header contains "image" are decoded, and every other part is
        // dropped.
        if (imageHeader.Contains("image"))
        {
            JpegFrameExtractor.Extract(chunk, true,
                FrameCallback);
        }
    }

    private string GetFrameRateQuery()
    {
        // Mirrors SetCameraSettings: the configured live rate is requested only when the camera's
        // own frame-rate setting is not in use, and otherwise fps=0 is sent.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            return string.Format("&fps={0}", subParams.LiveFrameRate);
        }

        return "&fps=0";
    }
}
