/*
 * Declares asynchronous sending of monitoring structure and monitoring info to a URL the caller
 * supplies.
 */
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.Monitoring;

internal interface IMonitoringInfoSender
{
    Task SendMonitoringInfoAsync(MonitoringStructureInfo monitoringStructureInfo, MonitoringInfo monitoringInfo, string urlToSend);
}
