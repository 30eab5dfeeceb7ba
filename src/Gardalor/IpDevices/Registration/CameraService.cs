using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Registration
{
    /// <summary>
    /// The camera service a plug-in's GetCameraService builds: a CameraStreamProvider whose stream classes the
    /// plug-ins fill under the names they give the map.
    /// The server's channels (RealTimeChannelManager, through ICameraServiceProvider) start and receive a stream under
    /// the server's names: SubStreamA/SubStreamB/SubStreamC for the video of the main, alternative and third stream,
    /// SoundMainStream/SoundAltStream for their sound (StreamTypeConverter.ToVideoChannelStreamType/
    /// ToSoundChannelStreamType); the drivers raise the same streams under theirs (StreamTypeExtensions.
    /// ToPrimaryChannelType/ToSecondaryChannelType), which the plug-ins fill the map under. Through the interface this
    /// service takes the one for the other; other names pass as they are.
    /// </summary>
    public partial class CameraService : CameraStreamProvider, ICameraServiceProvider
    {
        private static readonly global::Gardalor.StreamTypes[] ChannelStreams =
            { global::Gardalor.StreamTypes.Main, global::Gardalor.StreamTypes.Extra, global::Gardalor.StreamTypes.Extra2 };

        private readonly Dictionary<NewRawFrameEventHandler, NewRawFrameEventHandler> _serverHandlers =
            new Dictionary<NewRawFrameEventHandler, NewRawFrameEventHandler>();

        public CameraService(ConnectionParameters conParams, SubStreamParameters[] subParams)
            : base(conParams, subParams)
        {
        }

        public Dictionary<ChannelStreamTypes, Type> StreamProviderTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> SubStreamTypes => StreamClasses;
        /// <summary>HI SHARP's DVR (006 DeviceRegistrationPlugin2.cs) hands a new map in before it fills it: the map keeps an
        /// entry for every stream type (CameraStreamProvider's constructor), so what is handed in is taken entry by entry.</summary>
        public Dictionary<ChannelStreamTypes, Type> StreamTypeMap
        {
            get { return StreamClasses; }
            set { foreach (var entry in value) StreamClasses[entry.Key] = entry.Value; }
        }
        public Dictionary<ChannelStreamTypes, Type> StreamSourceTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamTypes => StreamClasses;
        public Dictionary<ChannelStreamTypes, Type> StreamProviders => StreamClasses;
        /// <summary>GeoVision's VS21600 (006 GeoVisionPlugin.cs) fills its OnvifFrameProvider's map under this name.</summary>
        public Dictionary<ChannelStreamTypes, Type> SubStreamProviders => StreamClasses;

        /// <summary>The drivers' name of a stream the server names so.</summary>
        internal static ChannelStreamTypes ToDeviceStreamType(ChannelStreamTypes serverStreamType)
        {
            foreach (var stream in ChannelStreams)
            {
                if (stream.ToVideoChannelStreamType() == serverStreamType)
                    return stream.ToPrimaryChannelType();
                if (stream.ToSoundChannelStreamType() != ChannelStreamTypes.None && stream.ToSoundChannelStreamType() == serverStreamType)
                    return stream.ToSecondaryChannelType();
            }
            return serverStreamType;
        }

        /// <summary>The server's name of a stream the drivers name so.</summary>
        internal static ChannelStreamTypes ToServerStreamType(ChannelStreamTypes deviceStreamType)
        {
            foreach (var stream in ChannelStreams)
            {
                if (stream.ToPrimaryChannelType() == deviceStreamType)
                    return stream.ToVideoChannelStreamType();
                if (stream.ToSoundChannelStreamType() != ChannelStreamTypes.None && stream.ToSecondaryChannelType() == deviceStreamType)
                    return stream.ToSoundChannelStreamType();
            }
            return deviceStreamType;
        }

        /// <summary>A media stream's streams as the plug-in names them, with the server's name of each video and sound
        /// stream the map gives a plug-in's name among them (a format supports SubStreamB when it supports ExtraStream,
        /// SoundMainStream when it supports PrimarySecondary), and MdStream where it names the motion detection
        /// MotionDetection (the slot ToRegisteredStreamType runs for MdStream).</summary>
        internal static ChannelStreamTypes WithServerStreamTypes(ChannelStreamTypes deviceStreamTypes)
        {
            foreach (var stream in ChannelStreams)
            {
                if ((deviceStreamTypes & ToDeviceStreamType(stream.ToVideoChannelStreamType())) != 0)
                    deviceStreamTypes |= stream.ToVideoChannelStreamType();
                var soundStreamType = stream.ToSoundChannelStreamType();
                if (soundStreamType != ChannelStreamTypes.None && (deviceStreamTypes & ToDeviceStreamType(soundStreamType)) != 0)
                    deviceStreamTypes |= soundStreamType;
            }
            if ((deviceStreamTypes & ChannelStreamTypes.MotionDetection) != 0)
                deviceStreamTypes |= ChannelStreamTypes.MdStream;
            return deviceStreamTypes;
        }

        /// <summary>
        /// The slot whose driver runs the server's stream: the camera's motion detector (MdStream, which the server
        /// starts when the channel's IsCamMDEnabled is on, as the proxy's processor does MotionDetection) is filled by
        /// some plug-ins (Beward, SibUs, Surveon) under MotionDetection only; the slot the plug-in filled runs. A sound
        /// slot a plug-in filled under the server's own name (TrendNet, VIVOTEK, SeeCOM, Verint) runs under it.
        /// </summary>
        private ChannelStreamTypes ToRegisteredStreamType(ChannelStreamTypes serverStreamType)
        {
            if ((serverStreamType == ChannelStreamTypes.SoundMainStream || serverStreamType == ChannelStreamTypes.SoundAltStream)
                && StreamClasses[serverStreamType] != null)
                return serverStreamType;
            var deviceStreamType = ToDeviceStreamType(serverStreamType);
            if (deviceStreamType == ChannelStreamTypes.MdStream && StreamClasses[ChannelStreamTypes.MdStream] == null
                && StreamClasses[ChannelStreamTypes.MotionDetection] != null)
                return ChannelStreamTypes.MotionDetection;
            return deviceStreamType;
        }

        void ICameraServiceProvider.StartStream(ChannelStreamTypes channelStreamType)
        {
            StartStream(ToRegisteredStreamType(channelStreamType));
        }

        void ICameraServiceProvider.StopStream(ChannelStreamTypes channelStreamType)
        {
            StopStream(ToRegisteredStreamType(channelStreamType));
        }

        event NewRawFrameEventHandler ICameraServiceProvider.NewRawFrame
        {
            add
            {
                if (value == null)
                    return;
                NewRawFrameEventHandler serverHandler = (sender, e) => value(sender, new NewRawFrameEventArgs(ToServerStreamType(e.StreamType), e.Frame));
                lock (_serverHandlers)
                    _serverHandlers[value] = serverHandler;
                NewRawFrame += serverHandler;
            }
            remove
            {
                NewRawFrameEventHandler serverHandler;
                lock (_serverHandlers)
                {
                    if (value == null || !_serverHandlers.TryGetValue(value, out serverHandler))
                        return;
                    _serverHandlers.Remove(value);
                }
                NewRawFrame -= serverHandler;
            }
        }
    }
}
