/*
 * Streams from a camera through CameraStreamBase2, always asking for stream number 2. Connect
 * parses the host and control port from the address, sets StreamType and then calls the base
 * connect, which builds the MediaStreamer from these fields. Static helpers read the camera's
 * stream configuration over HTTP and write back changed resolution, compression or frame rate.
 * Each write first reads the current values again.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.SourceMBase;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Gardalor.CameraSDK;

/// <summary>
/// Source of real-time frames from a network camera.
/// </summary>
public class SecondaryCameraStream : CameraStreamBase2
{
    #region constructors

    public SecondaryCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    } // SecondaryCameraStream()


    #endregion constructors

    #region methods

    protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken b)
    {
         // The host falls back to the full address, and the port to "80"; a non-numeric port makes
         // int.Parse throw before any streamer exists.
         _7Z6GkeiL76dS2AJdJd4hvAySxsA = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Host, conParams.Address);
            controlPort = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));
            // This value is fixed whatever subParams.StreamType says; the settings helpers below
            // still choose their stream id from subParams.
            StreamType = 2; // SUB2
            
               // CameraStreamBase2 passes the host field, controlPort and StreamType set just
               // above to MediaStreamer.
               return base._bMA9q4AD4EFFO8mWngcgmtXeBRD(b);
    } // _bMA9q4AD4EFFO8mWngcgmtXeBRD()



    /// <summary>
    /// Returns null; no stream token is provided.
    /// </summary>
    protected override string GetStreamToken()
    {
        return null;
    }


    protected override string GetSessionToken()
    {
        return null;
    }

    /// <summary>
    /// Makes one HTTP request for the stream configuration and returns the FORMAT, RESOLUTION,
    /// FRAMERATE and QUALITY text for one stream, plus the id it chose.
    /// </summary>
    private static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams,
       out string streamId, out string currentStreamType, out string currentResolution,
       out string currentFrameRate, out string currentQuality)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));
        string result = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(
            credential, string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));
        // Here Main gives "1" and any other type gives "2", unlike the fixed 2 used for streaming.
        if (subParams.StreamType == StreamTypes.Main)
            streamId = "1";
        else
            streamId = "2";
        // With no block for this id, IndexOf gives -1 and the reply is read uncut.
        int foundIndex = result.IndexOf("<STREAMID>" + streamId);
        if (foundIndex >= 0)
            result = result.Substring(foundIndex);
        //<FORMAT>H.264</FORMAT>
        //<RESOLUTION>1920x1080</RESOLUTION>
        //<FRAMERATE>15</FRAMERATE>
        //<QUALITY>3</QUALITY>
        currentStreamType = ResponseParser._LLNmkDBmBSQkxVEGfKtku8Rq6Uj(result, "FORMAT", new char[] { '>' }, new char[] { '<' });
        currentResolution = ResponseParser._LLNmkDBmBSQkxVEGfKtku8Rq6Uj(result, "RESOLUTION", new char[] { '>' }, new char[] { '<' });
        currentFrameRate = ResponseParser._LLNmkDBmBSQkxVEGfKtku8Rq6Uj(result, "FRAMERATE", new char[] { '>' }, new char[] { '<' });
        currentQuality = ResponseParser._LLNmkDBmBSQkxVEGfKtku8Rq6Uj(result, "QUALITY", new char[] { '>' }, new char[] { '<' }); ;
    }



    /// <summary>
    /// Each setting left to the application produces its own read and write pair, so up to three
    /// round trips to the camera. Requests and answers are logged.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));
        // Set Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            // Reading inside the block makes each write use the values left by any earlier write
            // in this call.
            GetCurrentSettings(conParams, subParams, out streamId,
                out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);
            string resolution = ResolutionFormatter._PooVdFnsDlUkZR6wxIjtHXwYDie(subParams.VideoResolution);

            // Only RESOLUTION changes; format, quality and frame rate are echoed from the read so
            // the camera keeps them.
            string urlResolution = string.Format(
                "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                 "<STREAMID>{1}" +
                 "<ENABLE>TRUE</ENABLE>" +
                 "<TVOUTPUT>FALSE</TVOUTPUT>" +
                 "<FORMAT>{2}</FORMAT>" +
                 "<RESOLUTION>{3}</RESOLUTION>" +
                 "<QUALITY>{4}</QUALITY>" +
                 "<FRAMERATE>{5}</FRAMERATE>" +
                 "</STREAMID></CMD>", conParams.Address,
              streamId, currentStreamType, resolution, currentQuality, currentFrameRate);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." +
                Environment.NewLine + "Request: " + urlResolution);
            string resolutionAnswer = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credential, urlResolution);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the camera settings: permission." +
                Environment.NewLine + "Answer: " + resolutionAnswer);

        }
        // Set Compression
        if (!subParams.IsUsingCamCompressionSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId,
                out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // Example: level 3 gives 30, which lies in 24 to 35, so 8 is sent. The full map is 0
            // and 1 to 1, 2 to 3, 4 to 14, 5 to 21, 6 to 29, 7 to 40, and 8 or above to 50. A
            // negative level misses every range and ends on 50.
            int compression = subParams.CompressionLevel * 10; // 0-10 -> 0-100
            if (compression >= 0 && compression < 12)
                compression = 1;
            else if (compression >= 12 && compression < 24)
                compression = 3;
            else if (compression >= 24 && compression < 36)
                compression = 8;
            else if (compression >= 36 && compression < 48)
                compression = 14;
            else if (compression >= 48 && compression < 60)
                compression = 21;
            else if (compression >= 60 && compression < 72)
                compression = 29;
            else if (compression >= 72 && compression < 84)
                compression = 40;
            else
                compression = 50;

            // The mapped number is sent as QUALITY, with the other fields kept.
            string url = string.Format(
               "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                "<STREAMID>{1}" +
                "<ENABLE>TRUE</ENABLE>" +
                "<TVOUTPUT>FALSE</TVOUTPUT>" +
                "<FORMAT>{2}</FORMAT>" +
                "<RESOLUTION>{3}</RESOLUTION>" +
                "<QUALITY>{4}</QUALITY>" +
                "<FRAMERATE>{5}</FRAMERATE>" +
                "</STREAMID></CMD>", conParams.Address,
             streamId, currentStreamType, currentResolution, compression, currentFrameRate);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: compression." +
                Environment.NewLine + "Request: " + url);
            // The answer is logged and not inspected, so failures show only in the log.
            string answer = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credential, url);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: compression." +
                Environment.NewLine + "Answer: " + answer);


        }
        // Set FPS
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string streamId;
            string currentStreamType;
            string currentResolution;
            string currentFrameRate;
            string currentQuality;
            GetCurrentSettings(conParams, subParams, out streamId,
                out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);

            // LiveFrameRate replaces FRAMERATE; the other values are sent back as read.
            string url = string.Format(
                    "http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101" +
                "<STREAMID>{1}" +
                "<ENABLE>TRUE</ENABLE>" +
                "<TVOUTPUT>FALSE</TVOUTPUT>" +
                "<FORMAT>{2}</FORMAT>" +
                "<RESOLUTION>{3}</RESOLUTION>" +
                "<QUALITY>{4}</QUALITY>" +
                "<FRAMERATE>{5}</FRAMERATE>" +
                "</STREAMID></CMD>", conParams.Address,
              streamId, currentStreamType, currentResolution, currentQuality, subParams.LiveFrameRate);

            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: FPS." +
                Environment.NewLine + "Request: " + url);
            string answer = CameraHttpClient3._4ISblSEmvAa2mbjLHMMKxIFAz3A(credential, url);
            Logger._a4vrJfyTni5AS1idvJd3KTEuuOv("Changing the settings on the camera: FPS." +
                Environment.NewLine + "Answer: " + answer);

        }
    } // SetCameraSettings()

    #endregion methods
} // class
