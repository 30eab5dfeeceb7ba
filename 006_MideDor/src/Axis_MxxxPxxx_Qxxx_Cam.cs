/*
 * Builds the connection settings for an HTTP microphone stream, reads a 4-byte interleaved frame
 * header, and parses camera responses about video motion detection. The microphone stream rebuilds
 * the camera's connection parameters before handing them to its base stream. The header class
 * turns two length bytes into payload and packet sizes. The static parser takes an XML application
 * list and picks the motion detection version, and it turns a JSON profile list into rectangles in
 * the 0..1 range. The three types share no state.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Protocols.RtspRtp.Rtsp;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection;

public class HttpMicrophoneStream : AxisAudioReceiveStream
{
    private const int HttpPort = 80;

    public HttpMicrophoneStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(GetMicrophoneConnectionParameters(conParams, subParams), subParams)
    {
    }

    /// <summary>
    /// If AdditionalParams is null or empty, the camera's own parameters are reused unchanged.
    /// Otherwise AdditionalParams replaces the second constructor argument, and the port storage is
    /// cut down to a single port 80 entry.
    /// </summary>
    private static ConnectionParameters GetMicrophoneConnectionParameters(ConnectionParameters camConnectionParameters, SubStreamParameters subParams)
    {
        if (String.IsNullOrEmpty(subParams.AdditionalParams))
        {
            return camConnectionParameters;
        }

        var httpPortInfo = camConnectionParameters.ExternalNetworkPortStorage[HttpPort];
        // The new storage holds only the HTTP entry. An externally defined port 80 keeps its
        // mapped value and stays external; any other case falls back to plain port 80, not
        // external.
        var newExtStorage = new Dictionary<int, ExternalNetworkPortInfo>
        {
            [HttpPort] = httpPortInfo.IsExternallyDefined
                ? new ExternalNetworkPortInfo(httpPortInfo.PortValue, true)
                : new ExternalNetworkPortInfo(HttpPort, false)
        };

        return new ConnectionParameters(camConnectionParameters.Id,
                                        subParams.AdditionalParams,
                                        camConnectionParameters.ChannelNum,
                                        camConnectionParameters.DevTypeId,
                                        camConnectionParameters.IsMultiChannelServer,
                                        camConnectionParameters.IsNarrow,
                                        camConnectionParameters.IsSoundOn,
                                        camConnectionParameters.IsTransmitSoundOn,
                                        camConnectionParameters.Login,
                                        camConnectionParameters.Password,
                                        camConnectionParameters.IsCamMDEnabled,
                                        camConnectionParameters.IsPTZ,
                                        camConnectionParameters.IsIOProcessingOn,
                                        camConnectionParameters.IsUseHttpProxyServer,
                                        newExtStorage,
                                        camConnectionParameters.PanoramicMode,
                                        camConnectionParameters.WasherParameters,
                                        camConnectionParameters.ExternalDeviceinformation,
                                        camConnectionParameters.SDVideoCorrectionEnabled,
                                        camConnectionParameters.SDVideoStabilizationEnabled,
                                        camConnectionParameters.IsIpv6Enabled);
    }
}

public class InterleavedFrameHeader : CustomHeaderBase
{
    public const int HeaderSize = 4;

    public override int MinRecievedBytes
    {
        get { return HeaderSize; }
    }

    public override byte[] Signature
    {
        get
        {
            return new byte[]
            {
                0x00, 0x10
            };
        }
    }

    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(byte[] binaryHeader, int beginOffset)
    {
        // The payload length takes 13 bits: all 8 bits of byte 2 shifted left by 5, plus the top 5
        // bits of byte 3. For example, bytes 0x01 and 0x10 give 32 | 2 = 34, so PacketLength is
        // 38.
        PayloadLength = ((binaryHeader[beginOffset + 2] << 5) | (binaryHeader[beginOffset + 3] >> 3));
        PacketLength = HeaderSize + PayloadLength;
        HeaderLength = HeaderSize;
    }
}


internal static class AxisResponseParser
{
    public static Axis_VideoMotionDetectionVersion ParseMotionVersion(string requestResult)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(requestResult);
        }
        catch (System.Xml.XmlException)
        {
            // If the XML is malformed, it is logged and the code falls back to the external
            // detector instead of throwing.
            Logger.LogError(String.Format("Failed to parse Video Motion Detection application data: \"{0}\"", requestResult));
            return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
        }

        // A document with no root element gives null here and also falls back to the external
        // detector.
        var applicationsList = document.Root?.Elements().ToList();
        if (applicationsList == null)
        {
            return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
        }

        var mdVersionResult = GetHighestMdVersion(applicationsList);
        return mdVersionResult;
    }

    public static List<DetectionArea3> ParseProfiles(string data)
    {
        var detectionProfilesList = new List<DetectionArea3>();
        // Null or empty input gives an empty list rather than a parse error.
        if (String.IsNullOrEmpty(data))
        {
            return detectionProfilesList;
        }

        var json = JObject.Parse(data);
        var profilesArray = (JArray)json.SelectToken("data.profiles");

        foreach (var profile in profilesArray)
        {
            var uid = profile.Value<int>("uid");
            // Only the first trigger is read. Each entry is used as a point, with its first
            // element as X and its last as Y.
            var triggerData = profile.SelectToken("triggers[0].data").ToList();

            // Despite the names, lx and ty are the largest X and Y, while rx and by are the
            // smallest, so the area is the bounding box of all trigger points.
            var lx = triggerData.Max(p => p.First.Value<double>());
            var ty = triggerData.Max(p => p.Last.Value<double>());
            var rx = triggerData.Min(p => p.First.Value<double>());
            var by = triggerData.Min(p => p.Last.Value<double>());

            var detectionRect = GetCameraMotionRect(rx, by, lx, ty);
            var detectionData = new DetectionArea3(uid, detectionRect.X, detectionRect.Y, detectionRect.Width, detectionRect.Height, 1, 1, 50, true);

            detectionProfilesList.Add(detectionData);
        }

        return detectionProfilesList;
    }

    private static Axis_VideoMotionDetectionVersion GetHighestMdVersion(IEnumerable<XElement> applicationsList)
    {
        var versions = new List<System.Version>();

        foreach (var app in applicationsList)
        {
            var nameAttribute = app.Attribute("Name");
            var versionAttribute = app.Attribute("Version");
            var statusAttribute = app.Attribute("Status");

            // An application counts only if its Name contains "vmd" and it has a Version
            // attribute. A version such as "4-2-0" is rewritten as "4.2.0" so that System.Version
            // can parse it.
            var isVmd = nameAttribute != null && IntParser.Contains(nameAttribute.Value, "vmd");
            if (!isVmd || versionAttribute == null)
            {
                continue;
            }

            var versionString = versionAttribute.Value;
            var formattedVersion = versionString.Replace("-", ".");
            var versionParsed = System.Version.TryParse(formattedVersion, out System.Version version);
            if (!versionParsed)
            {
                // A bad version string is logged and skipped. This happens before the status
                // check, so stopped applications can also log errors.
                Logger.LogError(String.Format("Invalid Vido Motion Detection version format: {0}", formattedVersion));
                continue;
            }

            // Only applications whose status is Running or Idle count toward the result.
            var isRunningOrIdle = statusAttribute != null && (statusAttribute.Value == "Running" || statusAttribute.Value == "Idle");
            if (isRunningOrIdle)
            {
                versions.Add(version);
            }
        }

        // Max over an empty list of reference types returns null, so when no application
        // qualifies, the result is the external detector. Otherwise the major number is cast to
        // the enum, so 4.2.0 gives 4.
        var versionResult = versions.Max();
        if (versionResult != null)
        {
            return (Axis_VideoMotionDetectionVersion)versionResult.Major;
        }

        return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
    }

    private static Rect GetCameraMotionRect(double rx, double by, double lx, double ty)
    {
        var leftBottomPoint = new Point(rx, by);
        var rightTopPoint = new Point(lx, ty);
        var convertedLeftBottomPoint = ConvertRealCoordinatesToScreenCoordinates(leftBottomPoint);
        var convertedRightTopPoint = ConvertRealCoordinatesToScreenCoordinates(rightTopPoint);
        // Rect built from two points covers both corners in any order, so the Y range being
        // reversed during conversion does not give a negative size.
        var rect = new Rect(convertedLeftBottomPoint, convertedRightTopPoint);

        return rect;
    }

    private static Point ConvertRealCoordinatesToScreenCoordinates(Point points)
    {
        var screenX = RangeMapper.Ratio(points.X, -1, 1, 0, 1);
        // X is mapped from the range -1..1 to 0..1, while Y is mapped to the range 1..0.
        var screenY = RangeMapper.Ratio(points.Y, -1, 1, 1, 0);
        var screenPoint = new Point(screenX, screenY);
        return screenPoint;
    }
}
