using System;
using System.IO;
using System.Xml.Serialization;

namespace Gardalor
{
    /// <summary>
    /// Switches for diagnosing a running program, read once from DebugParams.xml beside it; with no
    /// file (the normal case) or an unreadable one every switch is off.
    /// </summary>
    public class DebugParams
    {
        private static readonly Lazy<DebugParams> _instance = new Lazy<DebugParams>(Load, true);

        public DebugParams()
        {
            DebugServerParams = new DebugServerParams();
            DebugVisualizationParams = new DebugVisualizationParams();
            DebugSmartAssistantParams = new DebugSmartAssistantParams();
            DebugLoggerParams = new DebugLoggerParams();
        }

        public static DebugParams Instance
        {
            get { return _instance.Value; }
        }

        public DebugServerParams DebugServerParams { get; set; }

        public DebugVisualizationParams DebugVisualizationParams { get; set; }

        public DebugSmartAssistantParams DebugSmartAssistantParams { get; set; }

        public DebugLoggerParams DebugLoggerParams { get; set; }

        internal static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebugParams.xml"); }
        }

        private static DebugParams Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    using (var stream = File.OpenRead(FilePath))
                    {
                        var loaded = (DebugParams)new XmlSerializer(typeof(DebugParams)).Deserialize(stream);
                        if (loaded.DebugServerParams == null)
                            loaded.DebugServerParams = new DebugServerParams();
                        if (loaded.DebugVisualizationParams == null)
                            loaded.DebugVisualizationParams = new DebugVisualizationParams();
                        if (loaded.DebugSmartAssistantParams == null)
                            loaded.DebugSmartAssistantParams = new DebugSmartAssistantParams();
                        if (loaded.DebugLoggerParams == null)
                            loaded.DebugLoggerParams = new DebugLoggerParams();
                        return loaded;
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.LogException(e, FilePath);
            }
            return new DebugParams();
        }
    }

    /// <summary>The server's debug switches.</summary>
    public class DebugServerParams
    {
        public bool DisablePerformanceCounters { get; set; }

        public bool DisableStreamStatistic { get; set; }

        public bool DisableDbBackups { get; set; }

        /// <summary>The largest web-socket message a client may send, in MB (WebSocketController: its 2.5 MB buffer
        /// doubles up to this).</summary>
        public int MaxWebSocketMessageSizeMb { get; set; } = 10;

        /// <summary>The port the server's web socket (webapi/ws) listens on beside its HTTP port; 0: a free port.</summary>
        public int WebSocketPort { get; set; }
    }

    /// <summary>The GUI's debug switches (the standalone server's tray icon).</summary>
    public class DebugVisualizationParams
    {
        public bool DisableIconTray { get; set; }
    }

    /// <summary>The smart assistant service's address that replaces the default one (the messenger bot integration).</summary>
    public class DebugSmartAssistantParams
    {
        public string WebServiceAddress { get; set; }
    }

    /// <summary>The extra logs' switches (ArchiveEraseLog: the archive's clean-up choices, log "ArchiveErase").</summary>
    public class DebugLoggerParams
    {
        public bool EnableLogArchiveDeletingFiles { get; set; }
    }
}
