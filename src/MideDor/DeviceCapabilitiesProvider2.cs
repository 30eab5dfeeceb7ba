/*
 * Reports a device's capabilities as the stream ids read over its connection, using the Begin/End
 * asynchronous pattern. The constructor wraps StreamInfoReader.GetStreamIds in a delegate,
 * BeginGetCapabilities runs it with the base class's connection parameters, and EndGetCapabilities
 * takes that call's result and wraps it in DeviceCapabilities.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    /// <summary>
    /// Provides `DeviceCapabilities` of the device.
    /// </summary>
    public class DeviceCapabilitiesProvider2 : CapabilitiesProviderBase
    {
        private readonly GetStreamIdsDelegate _getStreamIds;

        public DeviceCapabilitiesProvider2(ConnectionParameters connectionParameters)
            : base(connectionParameters)
        {
            _getStreamIds = new GetStreamIdsDelegate(
                StreamInfoReader.GetStreamIds);
        }

        private delegate List<String> GetStreamIdsDelegate(
            ConnectionParameters connParameters);

        /// <inheritdoc />
        public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, Object state)
        {
            return _getStreamIds.BeginInvoke(ConnectionParameters, callback, state);
        }

        /// <inheritdoc />
        public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
        {
            // EndInvoke blocks until the read finishes and rethrows any exception it raised, so it
            // needs the IAsyncResult returned by BeginGetCapabilities.
            var streams = _getStreamIds.EndInvoke(asyncResult);

            return new DeviceCapabilities(streams);
        }
    }
}
