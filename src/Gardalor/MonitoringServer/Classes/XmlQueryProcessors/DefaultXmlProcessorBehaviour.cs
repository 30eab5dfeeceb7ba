/*
 * Maps a query name to a new query processor instance, one per call, for the four names it knows.
 */
namespace Gardalor.MonitoringServer.Classes.XmlQueryProcessors
{
    using Gardalor.Monitoring;

    internal class DefaultXmlProcessorBehaviour : IXmlProcessorBehaviour, IService
    {
        public XmlQueryProcessor GetXmlQueryProcessor(string queryName)
        {
            if (queryName == "stub")
            {
                return new XmlQueryProcessor(queryName);
            }

            if (queryName == "get_all")
            {
                return new XQP_GetAll(queryName);
            }

            if (queryName == "get_server_state")
            {
                return new XQP_GetServerState(queryName);
            }

            if (queryName == "get_channel_state")
            {
                return new XQP_GetChannelState(queryName);
            }

            // Names are compared exactly and case-sensitively; any other name, or null, gives
            // null, which callers must handle.
            return null;
        }
    }
}
