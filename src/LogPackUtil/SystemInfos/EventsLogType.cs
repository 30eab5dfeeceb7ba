/*
 * Event log kinds whose Description attributes hold the names Application and System.
 */
using System.ComponentModel;

namespace LogPackUtil.SystemInfos
{
    internal enum EventsLogType
    {
        [Description("Application")]
        Application,
        [Description("System")]
        System
    }
}
