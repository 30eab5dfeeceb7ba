/*
 * Builds the path and query part of an RTSP address for a Bosch device from connection and
 * sub-stream settings. The string grows in a fixed order: a tunnel or plain root, an optional
 * channel line, the codec selector (with a stream instance for H.264 and H.265), then optional
 * audio and metadata flags. An unsupported codec or stream type throws NotSupportedException.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices.Exceptions;
using StreamHelpers;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using SubStreamParameters = Gardalor.RealTimeFrameProviding.SubStreamParameters;
using StreamTypes = Gardalor.StreamTypes;

namespace CameraStreaming
{
    internal static class BoschUrlBuilder
    {
        public static string BuildRtspPath(
                 ConnectionParameters connectionParameters,
                 SubStreamParameters subStreamParameters)
        {
            // Example trace: a plain connection with one channel, an H.264 main stream, sound on
            // and metadata off gives "/?h26x=4&inst=1&enableaudio=1".
            string text = ConnectionInfoProvider.IsRtspTunnel(connectionParameters) ? "/rtsp_tunnel?" : "/?";
            if (connectionParameters.IsMultiChannelServer)
            {
                // The trailing ampersand lets the codec parameter follow directly.
                text += $"line={connectionParameters.ChannelNum}&";
            }

            switch (subStreamParameters.StreamFormat)
            {
                case VideoStreamFormats.Mpeg4:
                    // MPEG-4 adds no instance parameter, so its stream type is never checked.
                    text += "h26x=0";
                    break;
                case VideoStreamFormats.H264:
                case VideoStreamFormats.H265:
                    text += subStreamParameters.StreamFormat == VideoStreamFormats.H264 ? "h26x=4" : "h26x=5";
                    text += GetInstanceParameter(subStreamParameters);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Bosch: The wrong type of format is specified when connecting the Bosch device: {0}", subStreamParameters.StreamFormat));
            }

            if (connectionParameters.IsSoundOn)
            {
                text += "&enableaudio=1";
            }

            if (ConnectionInfoProvider.IsMetadataEnabled(connectionParameters))
            {
                text += "&vcd=2";
            }

            return text;
        }

        /// <summary>
        /// Main maps to instance 1 and Extra to instance 2; any other stream type throws.
        /// </summary>
        private static string GetInstanceParameter(SubStreamParameters subStreamParameters)
        {
            return subStreamParameters.StreamType switch
            {
                StreamTypes.Main => "&inst=1",
                StreamTypes.Extra => "&inst=2",
                _ => throw new NotSupportedException(string.Format("Bosch: The wrong stream type is set when the Bosch device is connected: {0}", subStreamParameters.StreamType)),
            };
        }
    }
}
