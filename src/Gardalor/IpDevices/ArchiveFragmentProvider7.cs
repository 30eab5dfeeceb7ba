/*
 * Adapts ArchiveFragmentLoader to the ArchiveFragmentProvider base. The device time zone is
 * fetched on first use and kept for this provider's lifetime. Each GetArchiveFragments call builds
 * a fresh loader with a new CGI executor for the requested UTC range.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;

namespace Gardalor.IpDevices
{
    public class ArchiveFragmentProvider7 : ArchiveFragmentProvider
    {
        private readonly DeviceTimeZoneProvider _timeZoneProvider;

        public ArchiveFragmentProvider7(ConnectionParameters conParams) : base(conParams)
        {
            _timeZoneProvider = new DeviceTimeZoneProvider(conParams, CgiCommandExecutorFactory.Create());
        }

        public override List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
        {
            TimeZoneInfo deviceTimeZone = _timeZoneProvider.GetTimeZone();

            ArchiveFragmentLoader cmd =
                new ArchiveFragmentLoader(ConParams, CgiCommandExecutorFactory.Create(),
                    deviceTimeZone);
            return cmd.GetArchiveFragments(startUtc, endUtc);
        }
    }
}
