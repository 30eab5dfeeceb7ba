/*
 * Declares an asynchronous send of monitoring structure and data to a URL the caller gives.
 */
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.Monitoring;

internal interface IMonitoringInfoSender
{
  Task SendMonitoringInfoAsync(MonitoringStructureInfo monitoringStructureInfo, MonitoringInfo monitoringInfo, string urlToSend);
}
