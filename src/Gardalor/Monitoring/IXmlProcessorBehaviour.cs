/*
 * Service contract that returns an XML query processor for a given query name.
 */
namespace Gardalor.Monitoring
{
    using Gardalor.MonitoringServer.Classes.XmlQueryProcessors;

    public interface IXmlProcessorBehaviour : IService
    {
        XmlQueryProcessor GetXmlQueryProcessor(string queryName);
    }
}
