/*
 * Answers channel status queries on a gateway. A POST body holding an XML list of channel Guids is
 * deserialized, each id is looked up as a real-time camera channel for the current user, and one
 * status per id is returned. A non-POST request, an empty list or an unreadable body yields
 * ChannelStatusResponse.Empty. The response is serialized by a formatter chosen from the request
 * parameters and headers.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gardalor.Config;
using SymeZo.Hls;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

#endregion

namespace SymeZo.RequestProcessors
{
    /// <summary>
    /// Процессор запросов к статуса каналов на шлюзе.
    /// </summary>
    [Gardalor.ClientServer.RawRequestProcessorRegInfo(RequestProcessorType = typeof(HttpChannelStatusOnGatewayRequestProcessor), RequestName = "channelstatus",
        NeedAuth = true)]
    internal class HttpChannelStatusOnGatewayRequestProcessor : ChannelStatusRequestProcessor
    {
        /// <summary>
        /// Source of the real-time camera channels and their stream states, filtered by the current
        /// user.
        /// </summary>
        private readonly GatewayRtChannelProvider _gatewayRtChannelProvider;

        public HttpChannelStatusOnGatewayRequestProcessor(IRequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader, GatewayRtChannelProvider gatewayRtChannelProvider)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
            _gatewayRtChannelProvider = gatewayRtChannelProvider;
        }

        public override void ProcessRequest()
        {
            // The method name is upper-cased before comparing, so any casing of POST is accepted.
            if (_httpListenerContext.HttpMethod.ToUpperInvariant() != "POST")
            {
                SendResponse(Gardalor.ClientServer.XmlStructures.ChannelStatusResponse.Empty);
                return;
            }

            var result = GetChannelStatusResponse();

            SendResponse(result);
        }

        private Gardalor.ClientServer.XmlStructures.ChannelStatusResponse GetChannelStatusResponse()
        {
            var ids = GetChannelIdFromRequest();
            // An empty list (including one produced by a body that could not be read) gives the
            // Empty response, not a response with ErrorCode 0 and no statuses.
            if (ids.Count == 0)
                return Gardalor.ClientServer.XmlStructures.ChannelStatusResponse.Empty;
            return new Gardalor.ClientServer.XmlStructures.ChannelStatusResponse
            {
                ErrorCode = 0,
                Statuses = GetChannelStatuses(ids)
            };
        }

        private List<Gardalor.ClientServer.XmlStructures.ChannelStatus> GetChannelStatuses(List<Guid> ids)
        {
            var result = new List<Gardalor.ClientServer.XmlStructures.ChannelStatus>();
            foreach (var id in ids)
            {
                // Channels the user cannot see, or that do not exist, get a status built from
                // fixed values, and the last constructor argument is false instead of true.
                var camera = _gatewayRtChannelProvider.FindRealTimeCameraChannelForUser(id, CurrentUser);
                if (camera == null)
                    result.Add(new Gardalor.ClientServer.XmlStructures.ChannelStatus(id, false, true, false));
                else
                {
                    //id хороших каналов
                    var state = camera.State;
                    // A channel counts as stable when one substream is Online and the other is not
                    // in Error. For example, A Online with B in a non-Error state gives true, A
                    // Online with B in Error gives false, and A in Error with B Online gives
                    // false.
                    var isStable = (state.GetStreamState(Gardalor.IpDevices.ChannelStreamTypes.SubStreamA) ==
                                    Gardalor.RealTimeFrameProviding.StreamState.Online &&
                                    (state.GetStreamState(Gardalor.IpDevices.ChannelStreamTypes.SubStreamB) !=
                                     Gardalor.RealTimeFrameProviding.StreamState.Error)) ||
                                   ((state.GetStreamState(Gardalor.IpDevices.ChannelStreamTypes.SubStreamB) ==
                                     Gardalor.RealTimeFrameProviding.StreamState.Online) &&
                                    (state.GetStreamState(Gardalor.IpDevices.ChannelStreamTypes.SubStreamA) !=
                                     Gardalor.RealTimeFrameProviding.StreamState.Error));
                    result.Add(new Gardalor.ClientServer.XmlStructures.ChannelStatus(id, camera.State.ArchiveRec, isStable,
                        true));
                }
            }
            return result;
        }

        private void SendResponse(Gardalor.ClientServer.XmlStructures.ChannelStatusResponse result)
        {
            // The formatter supplies both the serialized body and the matching content type; the
            // body is always encoded as UTF-8.
            var formatter = ResponseFormatter.Create(_requestParameters, _httpListenerContext.Headers);

            var body = formatter.Format(result);
            var bytes = Encoding.UTF8.GetBytes(body);

            _httpListenerResponse.ContentType = formatter.ContentType;
            _httpListenerResponse.ContentLength64 = bytes.Length;
            _httpListenerResponse.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads and disposes the request body. Any read or deserialization failure is logged and
        /// turned into an empty list, so ProcessRequest still sends a response.
        /// </summary>
        private List<Guid> GetChannelIdFromRequest()
        {
            List<Guid> result;
            try
            {
                using (var stream = _httpListenerContext.InputStream)
                {
                    using (var reader = new StreamReader(stream, _httpListenerContext.ContentEncoding))
                    {
                        result = ServiceXmlSerializer.Deserialize<List<Guid>>(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception e)
            {
                this.LogException(e, "Не удалось получить список каналов.");
                result = new List<Guid>();
            }

            return result;
        }
    }
}
