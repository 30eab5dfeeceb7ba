/// <summary>
/// Process names of the product's programs that the server closes when it stops (ServiceStartup).
/// </summary>
internal static class ProcessNames
{
    private const string Brand = "Brirarel";

    internal const string Configurator = Brand + "Configurator";
    internal const string ClientProcessName = Brand + "Client";
    internal const string ViewerProcessName = Brand + "Viewer";
    internal const string ArchiveProcessName = Brand + "Archive";
    internal const string SyncProcessName = Brand + "Sync";
    internal const string ExporterProcessName = Brand + "Exporter";
    internal const string AnalyzerProcessName = Brand + "Analyzer";
    internal const string MonitorProcessName = Brand + "Monitor";
    internal const string RecorderProcessName = Brand + "Recorder";
    internal const string PlayerProcessName = Brand + "Player";
    internal const string UpdaterProcessName = Brand + "Updater";
    internal const string HelperProcessName = Brand + "Helper";
    internal const string NjpegDecoderHost = Brand + "NjpegDecoderHost";
    // The programs whose logs the log pack utility's analyser knows (Logs_Brirarel<name>).
    internal const string BlackBox = Brand + "BlackBox";
    internal const string Repair = Brand + "Repair";
    internal const string DirectoryService = Brand + "DirectoryService";
    internal const string IpVideoServer = Brand + "IpVideoServer";
    internal const string VideoServer = Brand + "VideoServer";
    internal const string VideoAnalytics = Brand + "VideoAnalytics";
    internal const string Secondary = Brand + "Secondary";
    internal const string Reserve = Brand + "Reserve";
    internal const string Reserve2 = Brand + "Reserve2";
    internal const string ServerProcessName = AppConstants.GalsaVelExeFileName;
    // The guardian (036, build/RalraNo), which the standalone server ends with itself.
    internal const string Guardian = "RalraNo";
}
