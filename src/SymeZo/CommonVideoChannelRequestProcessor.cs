/*
 * Holds the request parsing and admission checks shared by the video channel request processors.
 * The parse methods read query parameters (mode, sound, speed, starttime, isforward, localrequest)
 * into protected fields, so derived processors can use them. CheckRam rejects requests when memory
 * is short, and CheckAccess checks the user group before choosing the archive or the live access
 * check. A method that fails sends an error response and returns false, so callers should stop on
 * false. ParseArchiveMode must run before CheckAccess, because CheckAccess branches on the flag
 * that ParseArchiveMode sets.
 */
using System;
using System.Globalization;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using ClientServer;
using SymeZo.Server;
using SymeZo.Utils;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

namespace SymeZo
{
    [RawRequestProcessorRegInfo(
        RequestName = "test",
        NeedAuth = true,
        RequestProcessorType = typeof(CommonVideoChannelRequestProcessor))]
    internal abstract partial class CommonVideoChannelRequestProcessor : HttpRequestProcessorBase
    {
        protected const int MaxVideoQueueSize = 20;
        protected const int MaxSoundQueueSize = 300;

        /// <summary>
        /// Created once per processor instance, so each request processor has its own queue
        /// identifier.
        /// </summary>
        protected readonly Guid FramesQueueId = Guid.NewGuid();
        protected int _fps;
        protected int _requestedResolutionX;
        protected int _requestedResolutionY;
        protected RotationModes _rotationMode;
        /// <summary>
        /// Stays false unless ParseArchiveMode finds mode=archive. CheckAccess uses it to choose
        /// between the archive check and the live check.
        /// </summary>
        protected bool _isArchiveMode;
        /// <summary>
        /// Filled by ParseArchiveParams, which converts it to UTC as its last step.
        /// </summary>
        protected DateTime _archiveStartTime;
        protected double _archiveSpeed;
        protected bool _isForward;
        protected bool _oneFrameOnly;
        /// <summary>
        /// Only ParseSound sets this, and only ever to true. It is read through NeedPlaySound.
        /// </summary>
        private bool _isSoundRequested;
        protected bool IsLocalRequest;

        public CommonVideoChannelRequestProcessor(IRequestValidator requestValidator,
                                                  IAuthorizator authorizator,
                                                  IChannelsConfigReader channelsConfigReader)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
        }

        /// <summary>
        /// True only when sound was requested, the channel has sound on and the user's group allows
        /// it. The comparison with == true means an unset (null) group setting counts as a refusal.
        /// </summary>
        protected bool NeedPlaySound
        {
            get
            {
                bool soundRequested = _isSoundRequested && SecChannel.IsSoundOn;
                return soundRequested && CurrentUser.Group.CanReceiveSound == true;
            }
        }

        /// <summary>
        /// Integer division twice truncates the result. For example, 1,610,612,736 bytes gives
        /// 1536, and 1,000,000 bytes gives 0.
        /// </summary>
        private int ToMegabytes(long byteSize)
        {
            return (int)(byteSize / 1024 / 1024);
        }

        /// <summary>
        /// Sends an error response and returns false when memory is short; otherwise returns true.
        /// It rejects when free physical RAM is below 5% of the total. When a limit is configured
        /// (ramLimit is not -1), it also rejects when the BrirarelRam value from ProcessUtils is
        /// above 85% of that limit. For example, a total of 8000 MB with 350 MB available gives
        /// 350*100/8000 = 4 in integer arithmetic, which is under 5, so the request is rejected.
        /// </summary>
        protected bool CheckRam()
        {
            int ramLimit = Common.TotalRAMLimitMegaBytes;
            var system = PlatformAdapterFactory.PlatformAdapter
                .GetSystemServicesProvider().GetSystemEnvironmentServices();
            PhysicalMemoryInfo info = system.GetMemoryInfo();
            int totalRam = ToMegabytes(info.TotalPhysical);
            int availableRam = ToMegabytes(info.AvailablePhysical);
            int brirarelRam = ProcessUtils
                .GetInfoByPid(system).BrirarelRam;
            // If any reading is negative or the total is zero, both checks are skipped and the
            // request is admitted. The total > 0 test also keeps the percentage from dividing by
            // zero.
            if (availableRam >= 0 && totalRam > 0 && brirarelRam >= 0)
            {
                if ((availableRam * 100 / totalRam < 5)
                    ||
                    ((ramLimit != -1) && (brirarelRam * 100 / ramLimit > 85)))
                {
                    // The reported figures depend on the limit. With a limit set, the message
                    // shows the limit and brirarelRam; without one, it shows total and available
                    // RAM.
                    RespondErrorAndLog(
                        $"There is not enough memory (total RAM - {(ramLimit != -1 ? ramLimit : totalRam)} mb, available RAM - {(ramLimit != -1 ? brirarelRam : availableRam)} mb).",
                        $"Отклоняем запрос {Request.RawUrl}, т.к. недостаточно оперативной памяти");
                    return false;
                }
            }
            return true;
        }

        protected void ParseArchiveMode()
        {
            // The match ignores case. A missing or different mode leaves the flag as it was, so
            // live mode is the default.
            if (Parameters.ContainsKey("mode") &&
                string.Compare(Parameters["mode"], "archive", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _isArchiveMode = true;
            }
        }

        protected void ParseSound()
        {
            bool isSoundRequested = false;
            if (Parameters.ContainsKey("sound"))
            {
                isSoundRequested = string.Compare(Parameters["sound"], "on", StringComparison.OrdinalIgnoreCase) == 0;
            }

            // A value other than "on" leaves an earlier true untouched, because the field is only
            // ever raised and never cleared.
            if (isSoundRequested)
            {
                _isSoundRequested = true;
            }
        }

        /// <summary>
        /// Fills the speed, start time and direction fields. On a bad value it sends an error
        /// response and returns false, and any fields after that point are left unparsed.
        /// </summary>
        protected bool ParseArchiveParams()
        {
            _archiveSpeed = 1;
            if (Parameters.ContainsKey("speed"))
            {
                try
                {
                    // Parsed with the en-US culture so the decimal separator is always a dot,
                    // whatever the server's culture. For example, "1.5" gives 1.5.
                    _archiveSpeed = double.Parse(Parameters["speed"], CultureInfo.GetCultureInfo("en-US"));
                }
                catch
                {
                    RespondError("Parsing \"Speed\" parameter is failed");
                    return false;
                }
            }
            // Clamps speed into the range 0.1 to 20. For example, 50 becomes 20, and 0.05 or any
            // negative value becomes 0.1.
            if (_archiveSpeed > 20.0)
                _archiveSpeed = 20.0;
            else if (_archiveSpeed < 0.1)
                _archiveSpeed = 0.1;

            // If the start time cannot be read, parsing ends with false before the direction is
            // read.
            if (!TryGetDateTimeParameter("starttime", ref _archiveStartTime))
                return false;

            // The direction defaults to forward when isforward is absent. Boolean.TryParse accepts
            // "true" and "false" in any letter case.
            _isForward = true;
            if (Parameters.ContainsKey("isforward"))
            {
                if (!Boolean.TryParse(Parameters["isforward"], out _isForward))
                {
                    RespondError("Parsing \"IsForward\" parameter is failed");
                    return false;
                }
            }

            // Converted only after all parsing has succeeded. ToUniversalTime treats a value of
            // Unspecified kind as local time.
            _archiveStartTime = _archiveStartTime.ToUniversalTime();
            return true;
        }

        /// <summary>
        /// Administrators pass outright. For anyone else, a group whose transcoded-video permission
        /// is explicitly false is refused. An unset (null) permission falls through to the archive
        /// or live check, chosen by _isArchiveMode.
        /// </summary>
        protected bool CheckAccess()
        {
            if (User.IsAdministrator)
                return true;

            if (CurrentUser.Group.CanGetTranscodedVideoFromMobileServer != null &&
                CurrentUser.Group.CanGetTranscodedVideoFromMobileServer == false)
            {
                RespondError("Access to SymeZo denied for this usergroup");
                return false;
            }

            return _isArchiveMode ? CheckArchiveAccess() : CheckVideoAccess();
        }

        protected void ParseIsLocalRequest()
        {
            // Uses an exact, case-sensitive comparison with "true", unlike the other flags, so
            // "True" leaves IsLocalRequest false.
            if (Parameters.ContainsKey("localrequest")
                && Parameters["localrequest"] == "true")
            {
                IsLocalRequest = true;
            }
        }
    }
}
