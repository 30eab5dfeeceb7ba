// The client's modules and services GardalorClientModule registers (nothing else names
// them, so each holds only what the module asks of it: a module that registers nothing of its own, a service its
// callers only register).
namespace Gardalor.PlaceToRun.PlatformService
{
    /// <summary>The client's platform service (095's PlatformService, which takes the platform's requests).</summary>
    public interface IPlatformService
    {
    }

    /// <summary>The platform service is registered by GardalorClientModule itself: this module registers nothing.</summary>
    internal class PlatformServiceModule : RegistrationModule
    {
    }
}

namespace Gardalor.PlaceToRun.ApplicationStorage
{
    /// <summary>The client's folders are AppDataLocator's and ClientConfigRootPathProvider's: this module registers nothing.</summary>
    internal class ApplicationStorageModule : RegistrationModule
    {
    }
}

namespace Gardalor.Connections.ArchiveSearch
{
    /// <summary>The archive search of the client asks the servers through their request processors: this module registers nothing.</summary>
    internal class ArchiveSearchModule : RegistrationModule
    {
    }
}

namespace Gardalor.ThreadHandling
{
    /// <summary>The client's threads are its own: this module registers nothing.</summary>
    internal class ThreadHandlingModule : RegistrationModule
    {
    }
}

namespace Gardalor.GUI.Reports
{
    /// <summary>The archive report is registered by GardalorClientModule itself (IReport): this module registers nothing.</summary>
    internal class ReportModule : RegistrationModule
    {
    }
}

namespace Gardalor.LanguageProviding
{
    /// <summary>The client's language is LocalizationManager's: this module registers nothing.</summary>
    internal class LanguageProvidingModule : RegistrationModule
    {
    }
}

namespace Gardalor.VideosReport.VideoProvider
{
    /// <summary>The buffer of shared memory the client's video export reads frames through; its callers only register it.</summary>
    public interface ISharedMemoryBufferService
    {
    }

    public class SharedMemoryBufferService : ISharedMemoryBufferService
    {
    }
}

namespace Gardalor.VideosReport.VideoStitching
{
    /// <summary>Makes the engines that join exported video fragments; its callers only register it.</summary>
    public interface IVideoStitchingEngineFactory
    {
    }

    public class VideoStitchingEngineFactory : IVideoStitchingEngineFactory
    {
    }
}

namespace Gardalor.Archive.Services.Report
{
    /// <summary>A report of the client; its callers only register it.</summary>
    public interface IReport
    {
    }
}

namespace Gardalor.GUI.Archive.Report
{
    /// <summary>The report of the archive.</summary>
    public class ArchiveReport : Gardalor.Archive.Services.Report.IReport
    {
    }
}

namespace Gardalor.GUI.Common.ClientConfig
{
    /// <summary>The files of the client's settings; its callers only register it.</summary>
    public interface IClientConfigFilesProvider
    {
    }

    public class ClientConfigFilesProvider : IClientConfigFilesProvider
    {
    }

    /// <summary>The client's settings read from those files; its callers only register it.</summary>
    public interface IClientConfigsProvider
    {
    }

    public class ClientConfigsProvider : IClientConfigsProvider
    {
    }
}

namespace Gardalor.GUI.TimeZones
{
    /// <summary>The time zone the client shows times in; its callers only register it.</summary>
    public interface IClientTimeZoneSettingsProvider
    {
    }

    public class ClientTimeZoneSettingsProvider : IClientTimeZoneSettingsProvider
    {
    }
}

namespace Gardalor.GUI.Watermarks
{
    /// <summary>The picture of the watermark laid on exported video; its callers only register it.</summary>
    public interface IWaterMarkImageProvider
    {
    }

    public class WaterMarkImageProvider : IWaterMarkImageProvider
    {
    }
}

namespace GUISDK.WatermarkContainer
{
    /// <summary>The watermarks of the videos the client shows; its callers only register it.</summary>
    public interface IVideosWatermarkContainer
    {
    }

    public class VideosWatermarkContainer : IVideosWatermarkContainer
    {
    }
}

namespace GUISDK.SmallSearchResultsContainer
{
    /// <summary>A container of the small archive search results; its callers only register it.</summary>
    public interface ISmallSearchResultContainer
    {
    }

    public class SmallSearchResultContainer : ISmallSearchResultContainer
    {
    }

    /// <summary>The pool of those containers; its callers only register it.</summary>
    public interface ISmallSearchResultsPool
    {
    }

    public class SmallSearchResultsPool : ISmallSearchResultsPool
    {
    }
}

namespace GUISDK.WorkWithArchive
{
    /// <summary>The preview pictures of archive fragments; its callers only register it.</summary>
    public interface IArchivePreviewProvider
    {
    }

    public class ArchivePreviewProvider : IArchivePreviewProvider
    {
    }
}

// Namespaces GardalorClientModule imports whose types stand in the namespaces above.
namespace Gardalor.ArchiveVideoReport { }
namespace Gardalor.Interesting.ArchiveSearch.Reports { }
namespace Gardalor.GUI.FragmentsMode { }
