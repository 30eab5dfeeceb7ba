/*
 * Describes one camera series for the host. A static table holds its Guid and display name and
 * passes them to StreamHelpers.DeviceRegistry2.vRDlIOAqdBt when the type is first used, and
 * Initialize builds a descriptor from that entry. The descriptor's connection delegate picks
 * handler types from each sub-stream's format, so one device can be served by JPEG or H264
 * handlers. After the descriptor goes to host.p8h54l6pwmC, two ChannelRegistration objects, one
 * for MJPEG and one for H264, go to host.YDs54oRnnY4.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;

using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;

using System.Xml.XPath;

namespace CameraStreaming
{
    public class ThreeSDeviceDriver : DeviceEvents.DeviceDriverBase
    {
        #region Реестр Id - дружеского наименования моделей устройств
        /// <summary>
        /// Shared by the static constructor and RegisterN10xxSeries. The Guid must match in both
        /// places, or the indexer lookup throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Guid, string> ModelNamesById;

        static ThreeSDeviceDriver()
        {
            ModelNamesById = new Dictionary<Guid, string>();
            ModelNamesById.Add(new Guid("4C2C3083-21D9-4F32-AE8E-42903EA64241"), "N10xx");

            foreach (var guid in ModelNamesById.Keys)
            {
                StreamHelpers.DeviceRegistry2.vRDlIOAqdBt(guid, ModelNamesById[guid]);
            }
        }
        #endregion

        public Guid DriverId
        {
            get
            {
                // A constant driver identity, separate from the model Guid stored in
                // ModelNamesById.
                return new Guid("080CEFBE-DD15-4B51-8B11-DFDDC9A1D90A");
            }
        }

        public string Name
        {
            get
            {
                return "3S";
            }
        }

        public string Manufacturer
        {
            get
            {
                return "Macroscop";
            }
        }

        public void Initialize(DeviceEvents.DeviceHost host)
        {
            StreamHelpers.Logger.w40lg0L6Oo7 = host.EHT57zrGV2B();

            RegisterN10xxSeries(host);
        }

        private void RegisterN10xxSeries(DeviceEvents.DeviceHost host)
        {
            var deviceType = new DeviceEvents.DeviceDescriptor();

            deviceType.IO3J25W2cRV = new Guid("{4C2C3083-21D9-4F32-AE8E-42903EA64241}");
            // A factory for a CredentialVerificator with two case-insensitive patterns and fixed
            // default credentials. The second pattern allows an optional space or hyphen, so
            // "N1031", "n-1050" and "N 1099" all match.
            deviceType.O0lJ2HCGcMr = () => new CredentialVerificator(
                new Regex(@"3[Ss]", RegexOptions.IgnoreCase),
                new Regex(@"N[\s-]?10\d\d", RegexOptions.IgnoreCase),
                new System.Net.NetworkCredential("root", "root"),
                default(RegexVerificationFlags));
            deviceType.dTCJ2iK721j = ModelNamesById[deviceType.IO3J25W2cRV];
            deviceType.KM1J2eybckw = "3S";

            deviceType.jo4J2F6xVto = DevType_Capabilities.Device_EventsSource | DevType_Capabilities.Device_Audio_CodecSettings | DevType_Capabilities.Device_VideoChannels;
            deviceType.VrLJ2RdGhob = new List<DeviceEvents.DeviceCapability>() { StreamHelpers.r8uAV7Pb84jSOWKXh6GE.AsEPbDhxTDd };
            deviceType.P34J2EZenuC = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // Each connection gets a ThreeSConnectionHelper built from its own parameters.
                // METADATA is always served by InputCountSubStream, whatever the formats are.
                var connectionRoutine = new StreamHelpers.ConfiguredStream(conParam, subParams) { fMHlX7hMWq3 = new ThreeSConnectionHelper(conParam) };

                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.METADATA] = typeof(InputCountSubStream);
                // subParams[0] is read unconditionally, so an empty array throws
                // IndexOutOfRangeException. The first set's format picks one handler type for
                // VIDEO_MAIN, AUDIO_OUT and MANAGEMENT. Any format other than MJPEG or H264 leaves
                // all three unset.
                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_MAIN] = typeof(JpegStreamHandler);
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_OUT] = typeof(JpegStreamHandler);
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.MANAGEMENT] = typeof(JpegStreamHandler);
                }
                else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                {
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_MAIN] = typeof(H264StreamHandler);
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_OUT] = typeof(H264StreamHandler);
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.MANAGEMENT] = typeof(H264StreamHandler);
                }
                // The second set, read only when exactly two arrive, picks the handler for
                // VIDEO_SUB and AUDIO_IN the same way. Example: main H264 with sub MJPEG gives
                // H264StreamHandler for VIDEO_MAIN, AUDIO_OUT and MANAGEMENT, and
                // JpegStreamHandler for VIDEO_SUB and AUDIO_IN.
                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_SUB] = typeof(JpegStreamHandler);
                        connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_IN] = typeof(JpegStreamHandler);
                    }
                    else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                    {
                        connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_SUB] = typeof(H264StreamHandler);
                        connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_IN] = typeof(H264StreamHandler);
                    }
                }
                return connectionRoutine;
            };
            host.p8h54l6pwmC(deviceType);

            // The two registrations cover exactly the two formats the delegate handles, with the
            // same six stream types and all connection types.
            var tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.MJPEG, Lr7J2yP6iW2 = NetworkConnectionTypes.All };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.METADATA | ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.AUDIO_IN | ChannelStreamTypes.AUDIO_OUT | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);

            tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.H264, Lr7J2yP6iW2 = NetworkConnectionTypes.All };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.METADATA | ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.AUDIO_IN | ChannelStreamTypes.AUDIO_OUT | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);
        }
    }
}
