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
    internal const string ServerProcessName = AppConstants.GalsaVelExeFileName;
}
