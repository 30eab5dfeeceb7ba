/*
 * Decides whether an RTSP query may be served. It parses the query string into RtspSourceParams,
 * resolves the channel, and rejects missing or disabled channels. Unless authorization is skipped,
 * it then checks the login and the user's live or archive permission for that channel. Most
 * refusals return false; a failed login instead throws RtspAuthorizationException to the caller,
 * and any other exception is logged and yields false.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;
using Gardalor.Common.ErrorHandling.Default;
using Gardalor.Config;

internal class RtspRequestValidator {
    public static bool TryParseQuery(string query, IChannelAccess channelAccess, out RtspSourceParams queryParams) {
        // Assigned first so the out value is null if parsing throws; after a later refusal it may
        // already hold the parsed parameters.
        queryParams = null;
        try {
            var parsedParams = RtspQueryParser.Parse(query);
            queryParams = RtspSourceParams.Parse(parsedParams);

            var channel = FindChannel(queryParams, channelAccess);
            if (channel == null) {
                Logger.WriteInfo("Incorrect channelid.");
                return false;
            }
            if (channel.IsDisabled) {
                Logger.WriteInfo("Channel is disabled.");
                return false;
            }

            // When authorization is skipped, login and password are never checked, and neither is
            // channel permission.
            if (channelAccess.SkipAuthorization) return true;

            var user = channelAccess.TryGetAuthorizedUser(queryParams.Login, queryParams.Password);
            if (user == null) {
                Logger.WriteInfo("Incorrect login or password.");
                throw new RtspAuthorizationException("Incorrect login or password.");
            }
            if (channelAccess.IsChannelForbidden(user, channel.Id, queryParams.IsArchiveMode)) {
                Logger.WriteInfo("Forbidden selected channelid.");
                return false;
            }
            return true;
        } catch (RtspAuthorizationException) {
            // Rethrown so the general Exception handler below does not turn a failed login into a
            // plain false.
            throw;
        } catch (RtspSourceParams.RtspParsingParamsException ex) {
            Logger.WriteExceptionInfo(ex, ex.Message);
        } catch (Exception ex) {
            Logger.WriteExceptionInfo(ex, "Parsing rtsp parameters");
        }
        return false;
    }

    /// <summary>
    /// A channel number, when present, takes precedence over ChannelId; either lookup may return
    /// null, which callers treat as an unknown channel.
    /// </summary>
    public static IChannelDescription FindChannel(RtspSourceParams queryParams, IChannelAccess channelAccess) {
        if (queryParams.ChannelNum.HasValue) {
            return channelAccess.GetChannelDescription(queryParams.ChannelNum.Value);
        }
        return channelAccess.GetChannelDescription(queryParams.ChannelId);
    }
}
