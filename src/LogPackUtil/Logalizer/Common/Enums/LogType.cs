/*
 * Kinds of log records. Each member's Description holds its associated log file name, and
 * Undefinite is the kind that LogRecord's parameterless constructor assigns.
 */
using System.ComponentModel;

namespace LogPackUtil.Logalizer.Common.Enums
{
    public enum LogType
    {
        [Description("!_System_!.log")]
        System,
        [Description("Application.log")]
        Application,
        [Description("Performance.log")]
        Performance,
        [Description("archive.blog")]
        BinaryArchCounters,
        [Description("channels.blog")]
        BinaryChannelInfo,
        [Description("IpDevicePack.log")]
        IpDevicePack,
        [Description("AppConstruct.log")]
        AppConstruct,
        [Description("Undefinite")]
        Undefinite
    }
}
