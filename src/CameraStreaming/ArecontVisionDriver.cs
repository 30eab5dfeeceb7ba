/*
 * Registers one device family with the device host. The static constructor builds the vendor and
 * model regexes and the family name table and publishes the families to DeviceRegistry2.
 * Initialize then adds a device descriptor and two channel registrations. The descriptor pairs a
 * detection rule with a regex verifier and supplies a stream provider that picks, from the
 * sub-stream formats, which stream class serves each channel stream type. The channel
 * registrations declare the stream types fetched over HTTP for MJPEG and over RTSP for other
 * formats, matching the provider's choices.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using DeviceEvents;
using StreamHelpers;

namespace CameraStreaming
{
    public class ArecontVisionDriver : DeviceDriverBase
    {
        #region Static

        #region Match regexps

        /// <summary>
        /// Case-insensitive match for "AV", a digit, then any word characters, as in "AV5x";
        /// RightToLeft makes Match return the rightmost such token when several appear.
        /// </summary>
        private static readonly Regex ModelRegex;
        private static readonly Regex VendorRegex;

        #endregion

        #region Device type families Ids

        /// <summary>
        /// Filled once in the static constructor and read when the descriptor is built, so every
        /// family id used in RegisterDescriptions must be added there or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Guid, String> DeviceTypeFamilies;

        #endregion

        private static void RegisterDescriptions(DeviceHost hoster)
        {
            DeviceDescriptor XDevDescription = new DeviceDescriptor
            {
                TypeFamilyId = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31")
            };

            {
                XDevDescription.AcceptableDeviceTypeFamilies = new Guid[] { Guid.Parse("301F3A90-9E7B-41E4-9F51-EA6B446217F7") };

                // A new rule set is built on every call, pairing the ArecontDetectionRule with a
                // verifier that checks against VendorRegex and ModelRegex using default flags.
                XDevDescription.DetectionRulesProvider = delegate
                {
                    var rules = new DetectionRuleSet();
                    var detector = new ArecontDetectionRule();
                    var verifier = new RegexRule(VendorRegex, ModelRegex, default(RegexVerificationFlags));
                    rules.AddRule(detector, verifier);
                    return rules;
                };

                XDevDescription.DeviceTypeFamilyName = DeviceTypeFamilies[XDevDescription.TypeFamilyId];
                XDevDescription.ProtocolName = "Arecont Vision";

                XDevDescription.Capabilities =
                DevType_Capabilities.CanHasPanoramicMode | DevType_Capabilities.HttpCanHasFreeUri
                | DevType_Capabilities.CanHasNarrowVideoSupport | DevType_Capabilities.CanHasSoundSupport;


                XDevDescription.AvailableConnectionTypes = new List<DeviceCapability>()
                { StandardCapabilities.HttpConnection };

                // Offers a single panoramic mode, area number 1.
                XDevDescription.AvailableVideoModes = new PanoramicMode[]
                {
                    new PanoramicModeAreaNumber(1) //OneImage
                };

                // Index 0 is read unconditionally, so subParams must hold at least one element; a
                // main format other than MJPEG or UnknownVideoStream leaves the main stream types
                // unmapped, and entries past the second are ignored.
                XDevDescription.StreamProvider = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
                {
                    var XProtocolInst = new ConfiguredStream(conParam, subParams);

                    // The metadata stream is always served by the polling alarm sub-stream,
                    // whatever the video formats are.
                    XProtocolInst.AlarmSubStreams[ChannelStreamTypes.Metadata] = typeof(ArecontAlarmSubStream);

                    //Основной поток
                    if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        XProtocolInst.AlarmSubStreams[ChannelStreamTypes.MainStream] = typeof(ArecontMjpegStream);
                    }
                    else if (subParams[0].StreamFormat == VideoStreamFormats.UnknownVideoStream)
                    {
                        // An unknown format is served over RTSP, and that one class covers both
                        // the video-only and the video-with-audio stream types.
                        XProtocolInst.AlarmSubStreams[ChannelStreamTypes.MainStream] = typeof(ArecontRtspStream);
                        XProtocolInst.AlarmSubStreams[ChannelStreamTypes.MainVideoAudio] = typeof(ArecontRtspStream);
                    }

                    //Дополнительный поток
                    if (subParams.Length == 2)
                    {
                        // Checked only when exactly two sub-streams are given; the secondary
                        // stream follows the same format rules as the main one.
                        if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                        {
                            XProtocolInst.AlarmSubStreams[ChannelStreamTypes.SecondaryStream] = typeof(ArecontMjpegStream);
                        }
                        else if (subParams[1].StreamFormat == VideoStreamFormats.UnknownVideoStream)
                        {
                            XProtocolInst.AlarmSubStreams[ChannelStreamTypes.SecondaryStream] = typeof(ArecontRtspStream);
                            XProtocolInst.AlarmSubStreams[ChannelStreamTypes.SecondaryVideoAudio] = typeof(ArecontRtspStream);
                        }
                    }
                    return XProtocolInst;
                };

                hoster.AddDeviceDescriptor(XDevDescription);
            }

            // The two registrations mirror the stream provider: MJPEG over the primary HTTP
            // connection covers main, secondary and metadata, and other formats over primary RTSP
            // add the two video-audio types; both use the descriptor's family GUID.
            ChannelRegistration streamRegistration;
            //Параметры получения видеопотока - MJPEG
            {
                streamRegistration = new ChannelRegistration
                {
                    DescriptorId = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"),
                    StreamFormat = VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.PrimaryHttp,
                    Request =
                    {
                        SubStreamType = ChannelStreamTypes.MainStream | ChannelStreamTypes.SecondaryStream | ChannelStreamTypes.Metadata,
                        QueryParameters = new DeviceParameters[] { DeviceParameters.VideoStreamPort, DeviceParameters.VideoStreamPort }
                    }
                };
                hoster.AddChannelRegistration(streamRegistration);
            }

            //Параметры получения видеопотока - прочие форматы
            {
                streamRegistration = new ChannelRegistration
                {
                    DescriptorId = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"),
                    StreamFormat = VideoStreamFormats.UnknownVideoStream,
                    ConnectionType = NetworkConnectionTypes.PrimaryRtsp,
                    Request =
                    {
                        SubStreamType = ChannelStreamTypes.MainStream | ChannelStreamTypes.SecondaryStream
                            | ChannelStreamTypes.MainVideoAudio | ChannelStreamTypes.SecondaryVideoAudio | ChannelStreamTypes.Metadata,
                        QueryParameters = new DeviceParameters[] { DeviceParameters.VideoStreamPort, DeviceParameters.VideoStreamPort }
                    }
                };
                hoster.AddChannelRegistration(streamRegistration);
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so the regexes and family table are ready
        /// before Initialize builds the descriptor; every family in the table is also registered
        /// globally with DeviceRegistry2.
        /// </summary>
        static ArecontVisionDriver()
        {
            ModelRegex = new Regex("AV\\d\\w*", (RegexOptions.RightToLeft | RegexOptions.IgnoreCase));
            VendorRegex = new Regex("Arecont", RegexOptions.IgnoreCase);
            DeviceTypeFamilies = new Dictionary<Guid, String>();
            DeviceTypeFamilies.Add(new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31"), "AVxxxx");
            foreach (var Key in DeviceTypeFamilies.Keys)
                DeviceRegistry2.AddDeviceTypeFamily(Key, DeviceTypeFamilies[Key]);
        }

        #endregion

        public Guid Id => new Guid("6C2CA37A-70D1-4e03-9E59-73AD9FEF9CA5");
        public string Name => "Arecont Vision";
        public string Manufacturer => "Macroscop";

        /// <summary>
        /// Logger resources are taken from the host first; each call then passes a new descriptor
        /// and two new channel registrations to the host.
        /// </summary>
        public void Initialize(DeviceHost Hoster)
        {
            Logger.Resources = Hoster.GetResources();
            RegisterDescriptions(Hoster);
        }
    }
}
