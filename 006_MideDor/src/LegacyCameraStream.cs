/*
 * Connects to a camera by filling in the host, control port and stream number before the base
 * connect runs, and offers static helpers that change settings over HTTP. GetCurrentSettings reads
 * the camera's stream configuration and cuts out the block for the chosen stream.
 * SetCameraSettings uses it before each change, so a write carries the current values for every
 * field except the one being set. Changes to resolution, compression and frame rate are each made
 * only when the camera's own setting is not in use.
 */
using System;
using System.Linq;
using System.Net;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.SourceMBase;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;
using Basic.Utils.Network;
using Basic.Data;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Gardalor.Frames.Sound;
using System.Threading;
using Basic.Threading;
using SBasePCM;
using Gardalor.CameraSDK;

/// <summary>
/// Source of real-time frames from a network camera.
/// </summary>
public class LegacyCameraStream : StreamProviderBase
{
    #region constructors

   
        public LegacyCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    } // LegacyCameraStream()
   

    #endregion constructors

    #region methods

  
    protected override bool _bMA9q4AD4EFFO8mWngcgmtXeBRD(CancellationToken b)
    {
          // The whole address is given as the fallback host and "80" as the fallback port;
          // int.Parse throws if the port text is not numeric, which stops the connect.
          _7Z6GkeiL76dS2AJdJd4hvAySxsA = NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Host, conParams.Address);
            controlPort = int.Parse(NetworkAddressHelper._yPdh62f5WlzFDZjmX54A9CSxQCM(conParams.Address, AddressPart.Port, "80"));
            // Main maps to 1, and every other stream type maps to 2.
            if (subParams.StreamType == StreamTypes.Main)
                StreamType = 1; // Main
            else
                StreamType = 2; // SUB2

            // The base connect reads these fields, so they must be set before this call.
            return base._bMA9q4AD4EFFO8mWngcgmtXeBRD(b);
    } // _bMA9q4AD4EFFO8mWngcgmtXeBRD()



    /// <summary>
    /// No stream token is supplied; the method returns null.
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
    /// Fetches the stream settings in one HTTP call with the account from the connection
    /// parameters. It returns four tag values as the camera wrote them, plus the stream id used.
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
        // This id comes from subParams.StreamType and matches the 1 or 2 that connect picks.
        if (subParams.StreamType == StreamTypes.Main)
            streamId = "1";
        else
            streamId = "2";
        // If the reply has no block for this stream id, IndexOf returns -1 and the reply is parsed
        // uncut.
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
        currentQuality = ResponseParser._LLNmkDBmBSQkxVEGfKtku8Rq6Uj(result, "QUALITY", new char[] { '>' }, new char[] { '<' });
    }



    /// <summary>
    /// Sends up to three separate write requests, one for each setting the caller does not leave to
    /// the camera, and logs each request and each answer.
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
            // Settings are read again inside each block, so a later write keeps a value changed by
            // an earlier one.
            GetCurrentSettings(conParams, subParams, out streamId,
                out currentStreamType, out currentResolution,
                out currentFrameRate, out currentQuality);
            string resolution = ResolutionFormatter._PooVdFnsDlUkZR6wxIjtHXwYDie(subParams.VideoResolution);

            // All four fields are sent each time, with only the resolution replaced and format,
            // quality and frame rate echoed back as read.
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

            // Levels become bands of 12: 0 and 1 give 1, 2 gives 3, 3 gives 8, 4 gives 14, 5 gives
            // 21 (50 is in 48 to 59), 6 gives 29, 7 gives 40, and 8 or more give 50. A negative
            // level fails every range check and also gives 50.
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

            // The mapped number goes into the QUALITY field; the other fields are sent back as
            // read.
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
            // The answer is only logged and not checked, so a rejected change does not raise an
            // error here.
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
            // The requested live frame rate replaces FRAMERATE, and the rest is sent back
            // unchanged.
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
