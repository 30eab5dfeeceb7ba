using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Xunit;

namespace Backend.Tests
{
    public class Devices3Tests
    {
        /// <summary>A host that keeps what a plug-in registers.</summary>
        private class RecordingHost : IPluginHost
        {
            public readonly List<DevType_RegInfo> DevTypes = new List<DevType_RegInfo>();
            public readonly List<MediaStream_RegInfo> MediaStreams = new List<MediaStream_RegInfo>();

            public void RegisterDevType(DevType_RegInfo devTypeInfo) => DevTypes.Add(devTypeInfo);
            public void RegisterMediaStreamInfo(MediaStream_RegInfo mediaStreamInfo) => MediaStreams.Add(mediaStreamInfo);
            public IMcLogMgr GetCamerasLogManager() => throw new NotSupportedException();
            public void RegisterExternalEvent(Type eventType) => throw new NotSupportedException();
            public IPluginHostFactory CreatePluginHostFabric() => throw new NotSupportedException();
            public Localization.ILocalizationManager GetLocalizationManager() => throw new NotSupportedException();
            public void RegisterMotionDetector(Type detectorType) => throw new NotSupportedException();
        }

        [Fact]
        public void RegisteringMediaStreamsGivesTheHostOneInfoPerKnownFormatAndSkipsUnknownOnes()
        {
            var host = new RecordingHost();
            var deviceType = Guid.NewGuid();
            var caps = new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.PrimaryStream | ChannelStreamTypes.SecondaryStream };

            host.RegisterMediaStreams(deviceType,
                new[] { VideoStreamFormats.H264, (VideoStreamFormats)999, VideoStreamFormats.MJPEG },
                NetworkConnectionTypes.None, caps);

            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG }, host.MediaStreams.ConvertAll(i => i.StreamFormat).ToArray());
            Assert.All(host.MediaStreams, i =>
            {
                Assert.Equal(deviceType, i.DeviceTypeGuid);
                Assert.Same(caps, i.Capabilities);
            });
        }
    }
}
