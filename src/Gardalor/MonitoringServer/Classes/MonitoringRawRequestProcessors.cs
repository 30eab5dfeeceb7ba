namespace Gardalor.MonitoringServer.Classes
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using Gardalor.ClientServer;
    using Gardalor.Monitoring;
    using Gardalor.MonitoringServer.Classes.XmlQueryProcessors;
    using Newtonsoft.Json;
    using SylaFen.Json;

    /// <summary>
    /// The monitoring server's XML queries (raw request "xml"): the query (query_name, query_params) goes to the
    /// query processor the monitoring's XML behaviour gives for its name; the answer is the query's result as XML,
    /// an error result for a query it has no processor for or one that fails. No query of the monitoring server
    /// needs a login.
    /// </summary>
    [RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "xml", RequestProcessorType = typeof(MonitoringXmlRequestProcessor))]
    internal class MonitoringXmlRequestProcessor : RequestProcessorBase
    {
        private readonly IXmlProcessorBehaviour _xmlProcessorBehaviour;

        public MonitoringXmlRequestProcessor(IXmlProcessorBehaviour xmlProcessorBehaviour)
        {
            _xmlProcessorBehaviour = xmlProcessorBehaviour;
        }

        public override void ProcessRequest()
        {
            string requestText;
            using (var reader = new StreamReader(HttpRequestContext.InputStream, Encoding.UTF8))
                requestText = reader.ReadToEnd();

            var result = new XmlQueryResult(string.Empty, false, string.Empty, null);
            try
            {
                dynamic query = DynamicXmlParser.CreateFromString(requestText, false);
                string queryName = query.query_name;
                result.QueryName = queryName;
                var processor = _xmlProcessorBehaviour.GetXmlQueryProcessor(queryName);
                if (processor == null)
                    result.Msg = "Не найден обработчик для запроса.";
                else if (processor.NeedAuth)
                    result.Msg = "Запрос отклонен. Не найден указанный пользователь или пароль неверный.";
                else
                    result = processor.ProcessXmlQuery(query.query_params);
            }
            catch (Exception ex)
            {
                result.IsOk = false;
                result.Msg = "ОШИБКА при обработке запроса. " + ex.Message;
            }

            var body = Encoding.UTF8.GetBytes(result.ToString());
            HttpResponse.ContentType = "text/xml";
            HttpResponse.ContentEncoding = Encoding.UTF8;
            HttpResponse.SendChunked = false;
            HttpResponse.ContentLength64 = body.Length;
            HttpResponse.OutputStream.Write(body, 0, body.Length);
        }
    }

    /// <summary>
    /// What the monitoring agents push (raw request "api", api/SaveMonitoringInfo: their server's machine as JSON
    /// with the monitoring login): kept as the watched server's performance (AgentMain.SaveMonitoringInfo); a push for a
    /// server not watched is answered 404, a push that is not one 400.
    /// </summary>
    [RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "api", RequestProcessorType = typeof(MonitoringApiRequestProcessor))]
    internal class MonitoringApiRequestProcessor : RequestProcessorBase
    {
        private const string SaveMonitoringInfoMethod = "SaveMonitoringInfo";

        public override void ProcessRequest()
        {
            var path = HttpRequestContext.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length != 2 || !string.Equals(path[1], SaveMonitoringInfoMethod, StringComparison.OrdinalIgnoreCase)
                || HttpRequestContext.HttpMethod != "POST")
            {
                HttpResponse.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }

            SerializedDataWithAuth<WorkstationInfo> pushed;
            try
            {
                using (var reader = new StreamReader(HttpRequestContext.InputStream, Encoding.UTF8))
                    pushed = JsonConvert.DeserializeObject<SerializedDataWithAuth<WorkstationInfo>>(reader.ReadToEnd());
            }
            catch (JsonException)
            {
                pushed = null;
            }
            if (pushed == null || pushed.Data == null)
            {
                HttpResponse.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }
            HttpResponse.StatusCode = AgentMain.SaveMonitoringInfo(pushed.Data) ? (int)HttpStatusCode.OK : (int)HttpStatusCode.NotFound;
        }
    }
}
