/*
 * A static table pairs three model Guids with display names and hands each pair to
 * StreamHelpers.DeviceRegistry2.vRDlIOAqdBt once, when the type is first used. Initialize then
 * calls three private builders in a fixed order. Each builder fills a
 * DeviceEvents.DeviceDescriptor whose Guid is also its key into that table and attaches a delegate
 * that maps channel stream types to handler types. It then passes the descriptor to
 * host.p8h54l6pwmC, followed by one ChannelRegistration per video format to host.YDs54oRnnY4.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Gardalor;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CameraStreaming
{
    /// <summary>
    /// Driver for the BRINEVAN camera and recorder models; each model is described once and then
    /// registered with the host together with its stream formats.
    /// </summary>
    public class BrinevanDeviceDriver : DeviceEvents.DeviceDriverBase
    {
        #region Реестр Id - дружеского наименования моделей устройств
        /// <summary>
        /// Public, mutable and keyed by model Guid. Every builder reads it by indexer, so removing
        /// an entry makes Initialize throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<Guid, string> ModelNamesById;

        /// <summary>
        /// Runs once, before the first use of the type. Dictionary.Add throws ArgumentException on
        /// a duplicate Guid, which fails the type initializer; every later use of the class then
        /// throws TypeInitializationException.
        /// </summary>
        static BrinevanDeviceDriver()
        {
            ModelNamesById = new Dictionary<Guid, string>();

            ModelNamesById.Add(new Guid("EBE511C5-31FD-48D9-BD0D-00A0EF22A9E2"), "ABC-i(31x,41x,61x)(FR,FP,VP,VRP)");
            ModelNamesById.Add(new Guid("D5D62EBA-A314-4FD0-A9C4-B29AE7D0F356"), "ABC-i(2xx,4xx,6xx)(P,VP,VRP)");
            ModelNamesById.Add(new Guid("2D21B065-BB0C-4BFF-8096-25FEB89D5093"), "ABR");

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
                // A new Guid is parsed on every read, but the value is constant, so callers can
                // compare it by equality.
                return new Guid("82688C72-43DD-4228-9733-B22A16474F5F");
            }
        }

        public string Name
        {
            get
            {
                return "BRINEVAN";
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

            // The three builders run in this order, each with the same host.
            RegisterAbcI3xxSeries(host);
            RegisterAbcI2xxSeries(host);
            RegisterAbrRecorder(host);
        }

        private void RegisterAbcI3xxSeries(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor deviceType = new DeviceEvents.DeviceDescriptor();

            deviceType.IO3J25W2cRV = new Guid("{EBE511C5-31FD-48D9-BD0D-00A0EF22A9E2}");
            // The display name is looked up with the same Guid, so each name is defined in one
            // place. A Guid missing from the table throws KeyNotFoundException here.
            deviceType.dTCJ2iK721j = ModelNamesById[deviceType.IO3J25W2cRV];
            deviceType.KM1J2eybckw = "BRINEVAN";

            // A factory, so each invocation builds a fresh CredentialVerificator from two
            // case-insensitive patterns, fixed default credentials and default flags.
            deviceType.O0lJ2HCGcMr = () => new CredentialVerificator(
                new Regex("НОЕМ", RegexOptions.IgnoreCase),
                new Regex("Device_61", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "admin"),
                default(RegexVerificationFlags));

            deviceType.jo4J2F6xVto = DevType_Capabilities.Device_VideoChannels;
            // Invoked per connection with that connection's parameters. It returns a
            // ConfiguredStream whose YevlXMiqYeg map, keyed by ChannelStreamTypes, holds the
            // handler type for each stream type.
            deviceType.P34J2EZenuC = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                var connectionRoutine = new StreamHelpers.ConfiguredStream(conParam, subParams);

                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.MANAGEMENT] = typeof(ServiceStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_MAIN] = typeof(VideoStreamHandler);
                // VIDEO_SUB gets a handler only when exactly two sub-stream parameter sets arrive.
                // With one set the entry stays unset, even though the registrations below list
                // VIDEO_SUB.
                if (subParams.Length == 2)
                {
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_SUB] = typeof(VideoStreamHandler);
                }

                return connectionRoutine;
            };
            host.p8h54l6pwmC(deviceType);

            // One ChannelRegistration per video format. MPEG4, H264 and MJPEG share the same Guid,
            // TCP/IP plus UDP transport and the same stream set, so adding a format means adding
            // another such block.
            var tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.MPEG4, Lr7J2yP6iW2 = NetworkConnectionTypes.TCP_IP | NetworkConnectionTypes.UDP };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);

            tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.H264, Lr7J2yP6iW2 = NetworkConnectionTypes.TCP_IP | NetworkConnectionTypes.UDP };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);

            tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.MJPEG, Lr7J2yP6iW2 = NetworkConnectionTypes.TCP_IP | NetworkConnectionTypes.UDP };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);
        }

        private void RegisterAbcI2xxSeries(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor deviceType = new DeviceEvents.DeviceDescriptor();

            deviceType.IO3J25W2cRV = new Guid("{D5D62EBA-A314-4FD0-A9C4-B29AE7D0F356}");
            deviceType.dTCJ2iK721j = ModelNamesById[deviceType.IO3J25W2cRV];
            deviceType.KM1J2eybckw = "BRINEVAN";
            // This series alone gets an output sound codec object, built with 8000 and 1280 as
            // constructor arguments.
            deviceType.DL1J220344g = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(8000, 1280);

            deviceType.jo4J2F6xVto = DevType_Capabilities.Device_Audio_SimplexStereo | DevType_Capabilities.Device_Audio_Stream | DevType_Capabilities.Device_VideoChannels;
            deviceType.P34J2EZenuC = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                // Unlike the first series, this ConfiguredStream also receives, through
                // fMHlX7hMWq3, a BrinevanConnectionHelper built from the same connection
                // parameters.
                var connectionRoutine = new StreamHelpers.ConfiguredStream(conParam, subParams) { fMHlX7hMWq3 = new BrinevanConnectionHelper(conParam) };

                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.MANAGEMENT] = typeof(ServiceStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.METADATA] = typeof(EventStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.BACKCHANNEL] = typeof(AudioStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_OUT] = typeof(MotionStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_IN] = typeof(MotionStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_MAIN] = typeof(VideoStreamHandler);
                // As in the first series, VIDEO_SUB is mapped only for exactly two sub-stream
                // sets. The six entries above are always set.
                if (subParams.Length == 2)
                {
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_SUB] = typeof(VideoStreamHandler);
                }

                return connectionRoutine;
            };
            host.p8h54l6pwmC(deviceType);

            // This series uses NetworkConnectionTypes.All instead of TCP_IP | UDP, and only H264
            // and MJPEG are registered for it.
            var tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.H264, Lr7J2yP6iW2 = NetworkConnectionTypes.All };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.AUDIO_IN | ChannelStreamTypes.AUDIO_OUT | ChannelStreamTypes.BACKCHANNEL | ChannelStreamTypes.METADATA | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);

            tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.MJPEG, Lr7J2yP6iW2 = NetworkConnectionTypes.All };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.MANAGEMENT | ChannelStreamTypes.AUDIO_IN | ChannelStreamTypes.AUDIO_OUT | ChannelStreamTypes.BACKCHANNEL | ChannelStreamTypes.METADATA | ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB;
            host.YDs54oRnnY4(tu);
        }

        private void RegisterAbrRecorder(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor deviceType = new DeviceEvents.DeviceDescriptor();

            deviceType.IO3J25W2cRV = new Guid("{2D21B065-BB0C-4BFF-8096-25FEB89D5093}");
            deviceType.dTCJ2iK721j = ModelNamesById[deviceType.IO3J25W2cRV];
            deviceType.KM1J2eybckw = "BRINEVAN";

            // The recorder declares event and alarm capabilities but no Device_VideoChannels flag.
            // It also adds one capability from StreamHelpers.r8uAV7Pb84jSOWKXh6GE through
            // VrLJ2RdGhob.
            deviceType.jo4J2F6xVto = DevType_Capabilities.Device_EventsSourceEnabled | DevType_Capabilities.Device_AlarmOutput | DevType_Capabilities.Device_EventsSource;
            deviceType.VrLJ2RdGhob = new List<DeviceEvents.DeviceCapability>() { StreamHelpers.r8uAV7Pb84jSOWKXh6GE.AsEPbDhxTDd };
            deviceType.P34J2EZenuC = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {
                var connectionRoutine = new StreamHelpers.ConfiguredStream(conParam, subParams);

                // Every mapped stream type uses ArchiveStreamHandler. One sub-stream set yields
                // two entries; two sets add VIDEO_SUB and AUDIO_IN, for four.
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_MAIN] = typeof(ArchiveStreamHandler);
                connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_OUT] = typeof(ArchiveStreamHandler);
                if (subParams.Length == 2)
                {
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.VIDEO_SUB] = typeof(ArchiveStreamHandler);
                    connectionRoutine.YevlXMiqYeg[ChannelStreamTypes.AUDIO_IN] = typeof(ArchiveStreamHandler);
                }

                return connectionRoutine;
            };
            host.p8h54l6pwmC(deviceType);

            // A single H264 registration covers the recorder, listing the same four stream types
            // the delegate can map.
            var tu = new DeviceEvents.ChannelRegistration() { fr2J2rsuKlo = deviceType.IO3J25W2cRV, eTNJ2b43Mgr = VideoStreamFormats.H264, Lr7J2yP6iW2 = NetworkConnectionTypes.All };
            tu.OO2J218iL0m.uO8J2SYU5ff = ChannelStreamTypes.VIDEO_MAIN | ChannelStreamTypes.VIDEO_SUB | ChannelStreamTypes.AUDIO_OUT | ChannelStreamTypes.AUDIO_IN;
            host.YDs54oRnnY4(tu);
        }
    }
}
