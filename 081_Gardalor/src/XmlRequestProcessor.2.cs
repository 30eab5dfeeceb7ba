/// <summary>
/// Serves requests registered under the name "xml" without endpoint-level auth. It reads the body
/// as UTF-8 XML and logs it with the password hash masked. It then picks a query processor by
/// query_name, and only when that processor needs auth does it check server_login and
/// server_pass_hash through the authorizator before running query_params. The finally block always
/// writes the current result as a UTF-8 text/xml response, so parse errors, missing processors and
/// rejected logins all reach the client as messages. Each instance's log lines carry its own query
/// id.
/// </summary>
[Gardalor.ClientServer.RawRequestProcessorRegInfoAttribute(RequestName = "xml", NeedAuth = false, RequestProcessorType = typeof (XmlRequestProcessor))]
internal class XmlRequestProcessor : RequestProcessorBase {
    /// <summary>
    /// This counter is shared by all instances, and Interlocked.Increment gives each instance a
    /// distinct id starting at 1.
    /// </summary>
    private static long _lastQueryId;
    private static string _loggerName = "XmlQueries";
    private static readonly Gardalor.IMcLogger _logger;
    private long _queryId;
    public long QueryId {
        get { return _queryId; }
    }

    private readonly Gardalor.Config.IAuthorizator _authorizator;
    private readonly ArchiveEventsReaderFactory _archiveEventsReaderFactory;

    /// <summary>
    /// Configures the dedicated logger once per process, before any instance writes to it.
    /// </summary>
    static XmlRequestProcessor() {
        LoggerFactory.ConfigureLogger(_loggerName, "[%date]%n%message%n%n");
        _logger = LoggerFactory.GetLogger(_loggerName);
    }

    public XmlRequestProcessor(Gardalor.Config.IAuthorizator authorizator, ArchiveEventsReaderFactory archiveEventsReaderFactory) {
        _authorizator = authorizator;
        _archiveEventsReaderFactory = archiveEventsReaderFactory;
    }

    protected override void AssignQueryId() {
        _queryId = System.Threading.Interlocked.Increment(ref _lastQueryId);
    }

    public override void ProcessRequest() {
        try {
            string requestXml = "";

            Gardalor.ClientServer.XmlProcessors.XmlQueryResult result;

            using (var reader = new System.IO.StreamReader(HttpRequestContext.InputStream, System.Text.Encoding.UTF8)) {
                requestXml = reader.ReadToEnd();
            }

            // Masks the hash in both element and attribute form. For example,
            // <server_pass_hash>abc< is logged as <server_pass_hash>***<, and
            // server_pass_hash="abc" is logged as server_pass_hash="***".
            string loggedXml = System.Text.RegularExpressions.Regex.Replace(requestXml, "(server_pass_hash\\s*(?:>|=\\s*[\"']))[^<\"']*", "$1***");
            LogRequestInfo(string.Format("Новый запрос:\n{0}", loggedXml));

            // This placeholder gives the finally block something to send even when parsing fails
            // before any processor runs.
            result = new Gardalor.ClientServer.XmlProcessors.XmlQueryResult("", false, "", null);
            try {
                dynamic req = null;

                try {
                    req = Gardalor.DynamicXmlParser.CreateFromString(requestXml, false);
                } catch (System.Exception) {
                    var msg = "ОШИБКА. Неверная XML структура запроса. XML не корректен по форме.";
                    LogRequestInfo(msg);
                    result.Msg = msg;
                    // After the rethrow, the finally block still sends this message, and the outer
                    // catch then logs the exception.
                    throw;
                }

                string username = req.server_login;
                string password = req.server_pass_hash;

                string queryName = req.query_name;
                var query_params = req.query_params;
                result.QueryName = queryName;

                var xqProcessor = Gardalor.ClientServer.XmlProcessors.XmlQueryProcessor.GetXmlQueryProcessor(_archiveEventsReaderFactory.CreateReader(),
                                                                                                     queryName);

                if (xqProcessor == null) {
                    var msg = "Не найден обработчик для запроса.";
                    LogRequestInfo(msg);
                    result.Msg = msg;
                    // Returning here still sends the response, with this message, from the finally
                    // block.
                    return;
                }

                if (xqProcessor.NeedAuth) {
                    var user = _authorizator.TryGetAuthenticatedUser(new Gardalor.AuthInfo() { UserName = username, Password = password });

                    if (user == null) {
                        // The rejection message below is still sent through the finally block.
                        base.SetUnauthorized();

                        var msg = "Запрос отклонен. Не найден указанный пользователь или пароль неверный.";
                        LogRequestInfo(msg);
                        result.Msg = msg;
                        return;
                    }
                }

                try {
                    // On success, the processor's result replaces the placeholder entirely,
                    // including the QueryName assigned above.
                    result = xqProcessor.ProcessXmlQuery(query_params);
                    LogRequestInfo(string.Format("Ответ:\n{0}\n\n", result.ToString()));
                } catch (System.Exception ex) {
                    var msg = "ОШИБКА при обработке запроса.";
                    LogRequestInfo(msg);
                    // When ProcessXmlQuery throws, result still holds the placeholder, so the
                    // error text is sent in it.
                    result.Msg = msg + " " + ex.Message;
                    throw;
                }
            } finally {
                HttpResponse.ContentType = "text/xml";
                HttpResponse.ContentEncoding = System.Text.Encoding.UTF8;
                HttpResponse.SendChunked = false;

                var resultText = result.ToString();

                // An empty result is sent as the literal "Empty string", so the response body is
                // never empty.
                if (string.IsNullOrEmpty(resultText)) {
                    resultText = "Empty string";
                }

                var asyncState = System.Text.Encoding.UTF8.GetBytes(resultText);
                // The length is the UTF-8 byte count rather than the character count, because
                // non-ASCII text takes several bytes per character. Chunking is off, so the client
                // relies on this length.
                HttpResponse.ContentLength64 = (long)asyncState.Length;
                HttpResponse.OutputStream.Write(asyncState, 0, asyncState.Length);
            }
        } catch (System.Exception ex) {
            // Failures while writing the response also land here; they are logged and not
            // rethrown.
            ErrorLogger.LogException(this, ex, "Ошибка при обработке XML запроса клиента. hfaurhszae887");
        }
    }

    protected void LogRequestInfo(string message) {
        // Each line is prefixed with this instance's query id, which stays 0 if AssignQueryId was
        // never called.
        _logger.LogInfo(string.Format("QueryID = {0}\r\n{1}", _queryId, message));
    }

}
