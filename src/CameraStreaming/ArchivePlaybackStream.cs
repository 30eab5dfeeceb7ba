/*
 * Plays a recorder's archive over RTSP, wrapped in an HTTP playback session that the device must
 * grant first. OpenStream opens the base stream and then registers for playback, keeping the key
 * the device returns. PlaybackLoop posts playback_start with that key and the local start time
 * before it hands over to the base loop. ClearSources posts stop and then unregister with the same
 * key, resets the key and finishes with the base cleanup. So the calls must run in the order open,
 * loop, clear, and the key is the only state they share.
 */
namespace CameraStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Gardalor.Config;
    using Gardalor.IpDevices.Storage.Archive;
    using StreamHelpers;
    using Newtonsoft.Json;
    using MideDor.DevCon.Beward.Models.BDR16V;

    internal class ArchivePlaybackStream : RtspArchiveStreamBase
    {
        public static readonly double[] DefaultScales = new double[] {
            1
        };
        /// <summary>
        /// Supplies the fragment list for GetArchiveFragments and is built from the same connection
        /// parameters as the stream.
        /// </summary>
        private readonly BdR16VArchiveFileHelper archiveHelper;
        /// <summary>
        /// The key from the register response, sent with every start, stop and unregister request;
        /// empty means no registration is held, which makes ClearSources skip the HTTP teardown.
        /// </summary>
        private string playbackKey = string.Empty;
        /// <summary>
        /// One HTTP client, shared by the register, start, stop and unregister requests of a
        /// session.
        /// </summary>
        private readonly CgiWebClient httpSession;

        public ArchivePlaybackStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            this.archiveHelper = new BdR16VArchiveFileHelper(connectionParameters);
            this.httpSession = new CgiWebClient();
            Diagnostics2.SetVideoFormat(VideoStreamFormats.VSF_H265);
        }

        protected override RtspSessionBase CreateFrameSource(RtspClient client)
        {
            // The version string passed here is the same "1.000" that GetApiVersion returns; the
            // last argument is passed as null.
            return new ArchiveRtspSession(client, this.PlaybackParameters, this.StartTime, this.PlaybackRate, "1.000", null);
        }

        protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
        {
            return this.archiveHelper.GetFragments(from, to);
        }

        protected override TimeSpan GetReconnectDelay()
        {
            // A fixed two-second wait is used before the base class reconnects.
            return TimeSpan.FromSeconds(2);
        }

        protected override bool OpenStream(CancellationToken ct)
        {
            // If the base open fails, no register request is sent and the key stays empty, so a
            // later ClearSources makes no HTTP calls.
            if (!base.OpenStream(ct))
            {
                return false;
            }

            // Register here, and stop and unregister in ClearSources, all run inside a ScopedLock
            // built from the device address.
            using (new ScopedLock<string>(this.GetStreamParameters().Address))
            {
                // запрос регистрации соединения для PlayBack
                var requestRegister = "/datasearch/playback_authority_register";
                var responseRegister = HttpRequestExecutor.ExecuteGetRequest(this.httpSession, this.DeviceSettings, requestRegister);
                var playAuthRegisterResponseRegister = JsonConvert.DeserializeObject<BDR16V_PlaybackAuthorityRegister>(responseRegister);
                // A Code of Error in any letter case fails the open and leaves the key unset; any
                // other Code counts as success.
                if (playAuthRegisterResponseRegister.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                this.playbackKey = playAuthRegisterResponseRegister.Key;
            }

            return true;
        }


        protected override void PlaybackLoop(CancellationToken ct)
        {
            // The start request must come before the base loop; if the device answers Error, the
            // loop is never entered.
            if (this.PlaybackStartFailed())
            {
                return;
            }

            base.PlaybackLoop(ct);
        }

        /// <summary>
        /// Returns true on failure: an Error Code from playback_start is logged with the device
        /// message, and PlaybackLoop then stops.
        /// </summary>
        private bool PlaybackStartFailed()
        {
            #region playback_start

            var requestStart = "/datasearch/playback_start";
            // The post body carries the registered key and the start time formatted by
            // FormatPlaybackTime.
            var data = $"KEY={this.playbackKey}&PBtime={this.FormatPlaybackTime()}";
            var resultStart = HttpRequestExecutor.ExecutePostRequest(this.httpSession, this.DeviceSettings, requestStart, data);
            var playbackAuthorityPlayback = JsonConvert.DeserializeObject<BDR16V_PlaybackAuthorityRegister>(resultStart);

            if (playbackAuthorityPlayback.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Warning($"Request {requestStart} Returned a mistake {playbackAuthorityPlayback.Msg}");
                return true;
            }

            #endregion
            return false;
        }

        protected override void ClearSources()
        {
            // With no key (never registered, or already cleared), only the base cleanup runs.
            if (this.playbackKey == string.Empty)
            {
                base.ClearSources();
                return;
            }

            using (new ScopedLock<string>(this.GetStreamParameters().Address))
            {
                #region playback_stop
                var requestStop = "/datasearch/playback_stop";
                var postData = $"KEY={this.playbackKey}";
                var resultStop = HttpRequestExecutor.ExecutePostRequest(this.httpSession, this.DeviceSettings, requestStop, postData);
                var playbackData = JsonConvert.DeserializeObject<BDR16V_PlaybackAuthorityRegister>(resultStop);

                // On a stop error the warning is logged and the unregister and base disconnect
                // still run.
                if (playbackData.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Warning($"Playback Stop request returned a mistake: {playbackData.Msg}");
                }
                #endregion

                #region playback_unregister
                var playbackUnregisterRequest = "/datasearch/playback_authority_unregister";
                var playbackUnregisterParameter = $"KEY={this.playbackKey}";
                var playbackUnregisterResult = HttpRequestExecutor.ExecutePostRequest(this.httpSession, this.DeviceSettings, playbackUnregisterRequest, playbackUnregisterParameter);
                // The key is cleared before the unregister result is checked, so a failed
                // unregister still leaves the stream unregistered locally, and a repeated
                // ClearSources makes no HTTP calls.
                this.playbackKey = string.Empty;
                var playbackUnregisterData = JsonConvert.DeserializeObject<BDR16V_PlaybackAuthorityRegister>(playbackUnregisterResult);

                if (playbackUnregisterData.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Warning($"Playback Unregister The request returned the error: {playbackUnregisterData.Msg}");
                }
                #endregion
            }

            // The base cleanup runs last, after both requests, whatever Code they returned.
            base.ClearSources();
        }

        protected override string GetStreamPath()
        {
            // Channels are 1-based in settings and 0-based in the path: channel 3 gives
            // "/CH02MPB". Channel 11 gives "/CH10MPB".
            return $"/CH{this.DeviceSettings.ChannelNum - 1:D2}MPB";
        }

        protected override string GetApiVersion()
        {
            return "1.000";
        }

        protected override int GetRtspPort()
        {
            return 554;
        }

        /// <summary>
        /// Formats StartTime in local time as year/month/day hour:minute:second with no zero
        /// padding, so month 3 is written "3" and minute 7 is written "7".
        /// </summary>
        private string FormatPlaybackTime()
        {
            // DateTime должен быть локальным
            var lt = this.StartTime.ToLocalTime();
            return $"{lt.Year}/{lt.Month}/{lt.Day} {lt.Hour}:{lt.Minute}:{lt.Second}";
        }
    }
}
