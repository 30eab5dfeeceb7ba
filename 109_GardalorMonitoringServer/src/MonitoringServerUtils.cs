using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Gardalor.ClientServer;
using Gardalor.Monitoring;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

namespace Gardalor.MonitoringServer
{
    /// <summary>The monitoring server's logs: the request log AgentMain makes for itself and the application's log.</summary>
    internal static class LogUtils
    {
        /// <summary>Makes the named log (a file of the server's log folder); its entries take the server's log layout.</summary>
        public static void CreateFileAppender(string name, string pattern)
        {
            LoggerFactory.GetLogger(name);
        }

        public static IMcLogger GetLogger(string name)
        {
            return LoggerFactory.GetLogger(name);
        }

        public static IMcLogger GetAppLogger()
        {
            return LoggerFactory.GetLogger();
        }

        public static void LogError(Exception exception, string message)
        {
            LoggerFactory.LogError(exception, message);
        }
    }

    /// <summary>The error log of the channel testers.</summary>
    internal static class Log
    {
        public static void writeError(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }
    }

    internal static class MonitoringLogExtensions
    {
        public static void LogInfo(this IFrameLog source, string info)
        {
            source.LoggerInstance.LogInfo(source.GetFormattedLogStr(info));
        }

        public static void LogError(this IFrameLog source, string info)
        {
            source.LoggerInstance.LogError(source.GetFormattedLogStr(info));
        }

        /// <summary>A request processor's message, in the client-server log.</summary>
        public static void LogInfo(this IServerRequestProcessor processor, string info)
        {
            LoggerFactory.GetLogger("ClientServer").LogInfo(processor.GetType().Name + ": " + info);
        }

        public static void ToLogException(this Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }

        public static void ProcessException(this Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }

        /// <summary>The frame comes with every frame it depends on (a channel's cage hands it so).</summary>
        public static bool IsCompleteFrameRef(this FrameRef frameRef)
        {
            return frameRef.FrameWithDepends.Length == frameRef.FrameWrapper.DependenciesCount + 1;
        }
    }

    /// <summary>Server addresses as the monitoring server keys its servers by: scheme, host and port (8080 when none is named).</summary>
    internal static class UrlUtils
    {
        public static string NormalizeUrl(string url)
        {
            return UrlBuilder.BuildUrl(UrlHelper.GetHostFromUrl(url).ToLowerInvariant(), UrlHelper.GetPortFromUrl(url, 8080),
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? Gardalor.Network.NetworkProtocol.Https : Gardalor.Network.NetworkProtocol.Http);
        }
    }

    /// <summary>Where the monitoring server's program and its settings file are.</summary>
    internal static class Paths
    {
        public static string GetExecutableDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    internal static class FileOperations
    {
        /// <summary>Writes the file whole (through a temporary file beside it); false when it could not be written.</summary>
        public static bool SaveFileOnDisk(string path, byte[] content)
        {
            try
            {
                var temporary = path + ".tmp";
                File.WriteAllBytes(temporary, content);
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temporary, path);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "Не удалось записать файл " + path);
                return false;
            }
        }
    }

    /// <summary>The monitoring server's side of the watched servers' client API: their addresses and info channels.</summary>
    internal class ClientServerService
    {
        public string GetIp(string serverUrl)
        {
            return UrlHelper.GetHostFromUrl(serverUrl);
        }

        public int GetPort(string serverUrl, int defaultPort)
        {
            return UrlHelper.GetPortFromUrl(serverUrl, defaultPort);
        }

        /// <summary>Opens the server's info channel (the channels' events); a server process does not reload on its break.</summary>
        public void EstablishInfoChannelForServer(Guid serverId, Gardalor.Config.CommonConfig config, AuthInfo authInfo, bool debugLog)
        {
            InfoChannel.EstablishInfoChannelForServer(serverId, config, authInfo, false);
            if (debugLog)
                LoggerFactory.GetLogger().LogInfo("Инфо-канал сервера " + serverId + " открыт");
        }
    }

    /// <summary>SMS through a GSM modem on a serial port (text mode AT commands).</summary>
    internal static class MessageSender
    {
        public static void sendSms(MonitoringSmsSettings settings, string message)
        {
            using (var port = new SerialPort(settings.portName, settings.baudRate, settings.parity, settings.dataBits, settings.stopBits))
            {
                port.NewLine = "\r";
                port.Open();
                port.WriteLine("AT+CMGF=1");
                Thread.Sleep(500);
                port.WriteLine("AT+CMGS=\"" + settings.phoneNumber + "\"");
                Thread.Sleep(500);
                port.Write(message + (char)26);
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>The processor resources the testers' threads are made with.</summary>
    internal static class GlobalObjects
    {
        public static class CPUResources
        {
            /// <summary>Passed as the tester thread's stack size: 0 is the process's default.</summary>
            public const int ExclusiveThreadsCount = 0;
        }
    }
}

namespace Gardalor.Common
{
    /// <summary>The loggers the monitoring server's workers log through.</summary>
    internal static class Logger
    {
        public static IMcLogger GetLogger(string name)
        {
            return LoggerFactory.GetLogger(name);
        }

        public static void LogError(Exception exception, string message)
        {
            LoggerFactory.LogError(exception, message);
        }
    }
}

/// <summary>The SNMP trap sender's errors.</summary>
internal static partial class ErrorLog
{
    public static void Write(Exception exception, string message)
    {
        ErrorLogger.LogException(exception, message);
    }
}
