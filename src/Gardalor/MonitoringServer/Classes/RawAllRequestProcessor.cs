/*
 * Answers the unauthenticated raw "all" request by taking the get_all processor from the injected
 * behaviour and sending its header-less XML as one UTF-8 text/xml body with an explicit length.
 */
namespace Gardalor.MonitoringServer.Classes
{
    using Gardalor.ClientServer;
    using Gardalor.Monitoring;

    using System.Text;

    [RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "all", RequestProcessorType = typeof(RawAllRequestProcessor))]
    internal class RawAllRequestProcessor : RawRequestProcessor
    {
        private readonly IXmlProcessorBehaviour _xmlProcessorBehaviour;

        public RawAllRequestProcessor(IXmlProcessorBehaviour xmlProcessorBehaviour)
        {
            _xmlProcessorBehaviour = xmlProcessorBehaviour;
        }

        public override void ProcessRequest()
        {
            _request.InputStream.Close();
            _response.ContentType = "text/xml";
            _response.ContentEncoding = Encoding.UTF8;

            // The whole body is encoded into memory first, so its byte length is known and chunked
            // transfer is turned off.
            _response.SendChunked = false;

            var xqp = _xmlProcessorBehaviour.GetXmlQueryProcessor("get_all");
            byte[] buf = Encoding.UTF8.GetBytes(xqp.ProcessXmlQueryWithoutHeader().ToString());

            _response.ContentLength64 = buf.Length;
            _response.OutputStream.Write(buf, 0, buf.Length);
            _response.OutputStream.Close();

            _response.Close();
        }
    }
}
