/*
 * Takes sound frames from clients and passes them to a camera channel's sound output, letting only
 * one sound session per channel through at a time. Validation requires an authenticated user whose
 * group may transmit sound and who has real-time rights on the channel. For each request a static
 * per-channel TimeoutTracker decides: the owning session refreshes it, another session takes over
 * only after it times out, and any other request is dropped with no response. Forwarded frames are
 * answered with ServerResponseOk, failures with ServerResponseError.
 */
#region

using System;
using System.Collections.Concurrent;
using Gardalor.Config;

#endregion

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    public class OutputSoundRequestProcessor : RequestProcessor<ProxyContiniousInputSoundRequest>
    {
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Shared by all instances, with one tracker per channel id; nothing shown removes entries.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, TimeoutTracker> ChannelIdToOutputSoundSessions = new ConcurrentDictionary<Guid, TimeoutTracker>();

        public OutputSoundRequestProcessor(IAuthorizator authorizator)
        {
            _authorizator = authorizator;
        }

        /// <summary>
        /// Returns the problem instead of throwing it; null means the request is valid, and errors
        /// from the authorizator are logged and returned.
        /// </summary>
        protected override Exception _ValidateRequestSafe(ProxyContiniousInputSoundRequest request)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);

                // A missing user or group is denied just like a group without sound rights.
                if (user?.Group == null || !user.Group.CanTransmitSound)
                    return new ServerAccessDeniedException(request.GetType().Name);
                if (!_authorizator.IsGrantedRtForUser(user, request.ChannelId))
                    return new ServerAccessDeniedException(request.GetType().Name);
                return null;
            }
            catch (Exception e)
            {
                LoggerFactory.LogError(e.ToString());
                return e;
            }
        }

        protected override void ProcessRequestInternal(ProxyContiniousInputSoundRequest outputSoundRequest)
        {
            var ackRequestWriter = new SoundResponseWriter();
            var ackResponseHeaders = new SoundResponseHeaders();
            // A request from a session that does not own the channel returns here with nothing
            // written.
            if (!NeedToSendOutputSoundFrame(outputSoundRequest)) return;
            try
            {
                ServerContext
                .GetServerRealTimeCameraChannel(outputSoundRequest.ChannelId)
                .SendSound(outputSoundRequest.Frame);

                using (var serverResponseWriter = new ResponseEnvelope(OutputStream, ackRequestWriter, ackResponseHeaders))
                {
                    serverResponseWriter.Write(new ServerResponseOk());
                }
            }
            catch (Exception e)
            {
                // A failure to send the sound is reported to the client rather than thrown.
                using (var serverResponseWriter = new ResponseEnvelope(OutputStream, ackRequestWriter, ackResponseHeaders))
                {
                    serverResponseWriter.Write(new ServerResponseError(e));
                }
            }
        }

        #region Приватные методы

        /// <summary>
        /// Отправить или нет в выдачу
        /// </summary>
        /// <param name="outputSoundRequest">Запрос</param>
        /// <returns>Да или нет</returns>
        private static bool NeedToSendOutputSoundFrame(ProxyContiniousInputSoundRequest outputSoundRequest)
        {
            // The first request for a channel creates a tracker owned by its session; when two
            // first requests race, ConcurrentDictionary stores only one tracker.
            var activeOutputSoundSessionInfo =
                ChannelIdToOutputSoundSessions.GetOrAdd(outputSoundRequest.ChannelId,
                    c => new TimeoutTracker(outputSoundRequest.OutputSoundSessionId));

            return IsRequestWithActiveOutputSoundSession(outputSoundRequest.OutputSoundSessionId,
                activeOutputSoundSessionInfo);
        }

        /// <summary>
        /// Запрос с активной сессией
        /// </summary>
        /// <param name="outputSoundSessionIdFromRequest">Id сесси из запроса</param>
        /// <param name="activeOutputSoundSessionInfo">Информация о текущей сессии</param>
        /// <returns>Да или нет</returns>
        private static bool IsRequestWithActiveOutputSoundSession(Guid outputSoundSessionIdFromRequest,
            TimeoutTracker activeOutputSoundSessionInfo)
        {
            // The lock makes the check and the takeover one step per tracker. For example, while
            // session A is active, B is refused until A times out; then B takes over, and A is
            // refused until B times out.
            lock (activeOutputSoundSessionInfo)
            {
                if (activeOutputSoundSessionInfo.Identifier == outputSoundSessionIdFromRequest)
                {
                    activeOutputSoundSessionInfo.Touch();
                    return true;
                }
                if (activeOutputSoundSessionInfo.IsTimedOut())
                {
                    activeOutputSoundSessionInfo.SetIdentifier(outputSoundSessionIdFromRequest);
                    activeOutputSoundSessionInfo.Touch();
                    return true;
                }
                return false;
            }
        }

        #endregion
    }
}
