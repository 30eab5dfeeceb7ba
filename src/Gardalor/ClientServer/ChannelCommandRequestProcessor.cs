/*
 * Handles authenticated channel-command requests. Validation is handed to RequestValidator with
 * the request's credentials, the command and the client's data. Processing marks the command with
 * an id derived from the client and hands it to the real-time channels named in the command.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Commands;
using System;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ChannelCommandRequestProcessor : RequestProcessor<ChannelCommandRequest>
    {
        private readonly RequestValidator _requestValidator;

        public ChannelCommandRequestProcessor(RequestValidator requestValidator)
		{
            _requestValidator = requestValidator;
        }

        public override string ToString()
        {
            return "ChannelCommandRequestProcessor";
        }

        protected override Exception _ValidateRequestSafe(ChannelCommandRequest request)
        {
            // The exception returned here is the request's validation outcome; this class adds no
            // checks of its own.
            return _requestValidator.ValidateChannelCommandRequest(request.AuthInfo, request.ChannelCommand, ClientData);
        }

        protected override void ProcessRequestInternal(ChannelCommandRequest request)
        {
            ChannelCommand channelCommand = request.ChannelCommand;

            // The two ids are joined as text before hashing, so pairs that join to the same text,
            // such as "AB" with "" and "A" with "B", get the same ClientId.
            var clientIdStr = string.Concat(this.ClientData.ClientId, this.ClientData.ManagementClientId);
            channelCommand.ClientId = clientIdStr.GetHashCode();

            // The same command object is sent to every listed channel that has a real-time channel; an empty ChannelIds list
            // does nothing.
            for (int i = 0; i < channelCommand.ChannelIds.Count; i++)
            {
                var channel = ServerContext.GetServerRealTimeCameraChannel(channelCommand.ChannelIds[i]);
                if (channel != null)
                    channel.ExecCommand(channelCommand, true);
            }
        }
    }
}
