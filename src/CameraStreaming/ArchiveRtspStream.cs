/*
 * Supplies the fixed connection details for an archive RTSP substream: a stream path, port 554
 * (the standard RTSP port), a session built from the base's URI and credentials, a 2-second retry
 * interval and track id "1". Requests for archive fragments in a time range go to an
 * ArchiveFragmentProvider built from the same connection settings.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Device.CameraService;
using System;
using System.Collections.Generic;
using StreamHelpers;

namespace CameraStreaming
{
    internal class ArchiveRtspStream : ArchiveSubStreamBase
    {
        private readonly ArchiveFragmentProvider fragmentProvider;

        public ArchiveRtspStream(ConnectionParameters connectionSettings, ArchiveSubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
            // The provider is created once here and reused by every GetArchiveFragments call, so
            // all fragment lookups share one instance.
            fragmentProvider = new ArchiveFragmentProvider(connectionSettings, null);
        }

        protected override string GetStreamPath()
        {
            return "/realtime?id=0;mode=videoonly;rid=Recording_0;agent=onvif";
        }

        protected override int GetPort()
        {
            return 554;
        }

        protected override RtspSessionBase CreateRequest(RtspClient rtspClient)
        {
            return new ArchiveRtspSession(rtspClient, RtspUri, Login, Password, "1.000", null, null);
        }

        protected override List<ArchiveFragment> GetArchiveFragments(DateTime fromDateTime, DateTime toDateTime)
        {
            return fragmentProvider.GetArchiveFragments(fromDateTime, toDateTime);
        }

        protected override TimeSpan GetRetryInterval()
        {
            return TimeSpan.FromSeconds(2);
        }

        protected override string GetTrackId()
        {
            return "1";
        }
    }
}
