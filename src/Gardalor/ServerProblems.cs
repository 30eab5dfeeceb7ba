namespace Gardalor
{
    /// <summary>
    /// The problem a server reports about itself (to clients, in its server info). LicenseExpired is the
    /// code 10 the server's own licence check casts; None is a server with nothing to report.
    /// </summary>
    public enum ServerProblems
    {
        None = 0,
        NoLicense = 1,
        NetworkException = 2,
        VersionMismatch = 3,
        RemoveCorporateLicense = 4,
        ReserveLicenseError = 5,
        ReserveRuleError = 6,
        ReserveTimeError = 7,
        UnsupportedPlatform = 8,
        MinDriveSizeSmall = 9,
        LicenseExpired = 10,
        AuthorizationError,
        GuardantError,
        ReservedChannelLicenseError,
        ServiceStopped,
        RegistryError,
        OutOfMemory,
        InvalidKey,
        KeyIdMismatch,
        InvalidSoftware,
        InvalidSoftwareEdition,
        TimeByLicenseIsOut,
        LicensingDaemonNotInstalled,
        LicensingEnvironmentInitFailed,
        LicensingKeyConnectionESC,
        LicensingKeySearchFailed,
        IsBadSettingListMaxReservedChanngels,
        IsLicenseOverAvaliableTimeError,
        IsUsingMoreLicensedCamerasThenAvaliable,
        License_CannotGetCapabilities,
        License_EditionDoesNotMatch,
        License_FlashMemoryOfHaspBusy,
        License_HaspNotPresent,
        License_IPDevicesLicenseTestFail,
        License_KeyNotPresent,
        License_NotEncryptionServer,
        License_SoftClassMismatch,
        TooLowMemoryAmountForSdkUsage,
        DemoVersionExpired,
        HasNoValidLicense,
        LicenseCheckingProblem,
        ClockIsDifferentInServerAndLicense,
        FixingLicenseRights,
        LicenseRightLocked,
        CantBeFixedLicenseRight,
        ServerIsGettingLicenseRight,
        UnavailableSyretoServer
    }

    /// <summary>
    /// A fault found in the configuration a server runs with, as the server reports it in its server info.
    /// </summary>
    public enum IncorrectConfigProblem
    {
        None = 0
    }

    /// <summary>
    /// Which part of the system raised an event (the kind an EventInitiator is made for).
    /// </summary>
    public enum SystemInitiatorTypes
    {
        Unknown = 0,
        Undefined,
        System,
        Normal,
        Server,
        ServerApplication,
        CoreServer,
        Software,
        Subsystem,
        Archive,
        Client,
        WebClient,
        ConfigurationManager,
        FrameProvider,
        InfoProvidingRule,
        MemoryProcessor,
        Monitoring,
        TranscoderServer,
        VideoAnalyticsServer
    }

    /// <summary>
    /// Holds the problem the server last reported about itself; None until one is reported.
    /// </summary>
    public static class ServerProblemReporter
    {
        private static volatile ServerProblems _problem;

        public static void Report(ServerProblems problem)
        {
            _problem = problem;
        }

        public static ServerProblems GetProblems()
        {
            return _problem;
        }
    }
}
