/*
 * Two processors for real-time channel requests. The first checks each event command in a batch,
 * skips the invalid ones, and runs the valid ones on every channel they list. The second
 * subscribes a client to a channel stream, but only when the server's video input is a multicast
 * server.
 */
using System;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfoAttribute(NeedAuth = true,
        NeedConfig = true,
        NeedLicense = true,
        NeedSameVersion = false)
    ]
    internal class MultipleCommandsRequestProcessor : RequestProcessor<MultipleCommandsRequest>
    {
        public override string ToString()
        {
            return "MultipleCommandsRequestProcessor";
        }

        public MultipleCommandsRequestProcessor(RequestValidator requestValidator)
        {
            _requestValidator = requestValidator;
        }

        protected override void ProcessRequestInternal(MultipleCommandsRequest request)
        {
            foreach (Gardalor.RealTimeFrameProviding.GenerateEventCommand command in request.MultipleCommands)
            {
                // An invalid command is logged and skipped, so one bad command does not stop the
                // rest of the batch.
                Exception ex = _requestValidator.ValidateChannelCommandRequest(request.AuthInfo, command, ClientData);
                if (ex != null)
                {
                    LoggerFactory.LogErrorWithMessage(ex, "Wrong command in MultipleCommandsRequestProcessor, skipping it.");
                    continue;
                }

                // The id is the hash of client name joined with user name, so a pair always maps
                // to the same id within the process; different pairs whose joined text matches,
                // such as "ab"+"c" and "a"+"bc", also share it.
                command.ClientId = (ClientData.ClientName + ClientData.UserName).GetHashCode();
                for (int i = 0; i < command.ChannelIds.Count; i++)
                {
                    // The same command object is executed on each listed channel in order.
                    var channel = ServerContext.GetServerRealTimeCameraChannel(command.ChannelIds[i]);
                    channel.ExecCommand(command, true);
                }
            }
        }

         private readonly  RequestValidator _requestValidator;

    }

    [RequestProcessorRegInfoAttribute(NeedAuth = true,
        NeedConfig = true,
        NeedLicense = false,
        NeedSameVersion = false)
    ]
    public class KeepAliveMulticastRequestProcessor : RequestProcessor<KeepAliveMulticastRequest>
    {
        public override string ToString()
        {
            return "KeepAliveMulticastRequestProcessor";
        }
        protected override void ProcessRequestInternal(KeepAliveMulticastRequest request)
        {
            // The video input is looked up twice; when it is missing or is not a MulticastServer,
            // the request does nothing.
            if (ServerContext.GetVideoIn() == null)
                return;
            var vs = ServerContext.GetVideoIn() as MulticastServer;
            if (vs == null)
                return;
            // Subscriptions are keyed by channel and stream type together, so one client can
            // subscribe separately to several streams of one channel.
            ChannelStreamKey id = new ChannelStreamKey(request.ChannelId, request.StreamType);
            vs.AddSubscriber(id, request.ClientId);
        }
    }
}
