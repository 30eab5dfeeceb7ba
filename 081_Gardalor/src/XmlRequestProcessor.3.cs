/*
 * Handles an HTTP request whose UTF-8 body is an XML query and always answers with an XML
 * document. The body is logged with the password hash masked, then parsed into a dynamic object
 * whose server_login, server_pass_hash, query_name and query_params elements drive the rest.
 * query_name selects a query processor, and the user is authenticated only if that processor
 * requires it. The processor's result, or a default answer carrying an error message, is written
 * in a finally block, so every early return or rethrow still sends a response.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.XmlProcessors;
using Gardalor.Config;

/// <summary>
/// NeedAuth is false at this level because authentication is decided per query processor further
/// down.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "xml", RequestProcessorType = typeof(XmlRequestProcessor))]
internal class XmlRequestProcessor : RequestProcessorBase {
    private readonly IAuthorizator _authorizator;

    /// <summary>
    /// Shared by all instances and advanced atomically, so concurrent requests get distinct ids;
    /// the first id is 1.
    /// </summary>
    private static long _queryCounter = 0;
    private static Gardalor.IMcLogger _logger;
    private static String _logName = "XmlQueries";
    private long _queryId;

    public XmlRequestProcessor(IAuthorizator authorizator) {
        _authorizator = authorizator;
    }

    protected override void AssignQueryId() {
        _queryId = Interlocked.Increment(ref _queryCounter);
    }

    /// <summary>
    /// Registers the logger before _logger is read, so every instance logs to the same log name.
    /// </summary>
    static XmlRequestProcessor() {
        AppLog.RegisterLogger(_logName, "[%date]%n%message%n%n");
        _logger = AppLog.GetLogger(_logName);
    }


    public long QueryId {
        get { return _queryId; }
    }

    protected void LogRequest(string f) {
        _logger.LogInfo(String.Format("QueryID = {0}\r\n{1}", _queryId, f));
    }

    public override void ProcessRequest() {
        try {
            var xmlQuery = "";
            using (var readStream = new StreamReader(HttpRequest.InputStream, Encoding.UTF8)) {
                xmlQuery = readStream.ReadToEnd();
            }

            // The lazy match with Singleline masks each element separately, even across newlines:
            // "<server_pass_hash a='1'>abc</server_pass_hash>" is logged as "<server_pass_hash
            // a='1'>***</server_pass_hash>".
            var loggedQuery = Regex.Replace(xmlQuery, "(<server_pass_hash[^>]*>).*?(</server_pass_hash>)", "$1***$2", RegexOptions.Singleline);
            LogRequest(String.Format("Новый запрос:\n{0}", loggedQuery));
            // The default answer gives the finally block something to send; failure branches fill
            // in only its Msg.
            var answer = new XmlQueryResult("", false, "", null);
            try {
                dynamic xq = null;

                try {
                    xq = DynamicXmlParser.CreateFromString(xmlQuery, false);
                }
                catch(Exception ex) {
                    var ansErr = "ОШИБКА. Неверная XML структура запроса. XML не корректен по форме.";
                    LogRequest(ansErr);
                    answer.Msg = ansErr;
                    // The rethrow reaches the outer catch for reporting, and the finally block
                    // still sends the answer with this message.
                    throw;
                }
                    

                String login = xq.server_login;
                String passHash = xq.server_pass_hash;
                String queryName = xq.query_name;
                dynamic queryParams = xq.query_params;
                answer.QueryName = queryName;

                var processor = XmlQueryProcessor.GetXmlQueryProcessor(queryName);
                if (processor == null) {
                    var ansErr1 = "Не найден обработчик для запроса.";
                    LogRequest(ansErr1);
                    answer.Msg = ansErr1;
                    // Returning here still runs the finally block, so the client receives this
                    // message.
                    return;
                }
                if (processor.NeedAuth == true) {
                    if (_authorizator.TryGetAuthenticatedUser(new AuthInfo() {UserName = login, Password = passHash}) ==
                        null) {
                        OnAuthFailed();
                        var ansErr2 = "Запрос отклонен. Не найден указанный пользователь или пароль неверный.";
                        LogRequest(ansErr2);
                        answer.Msg = ansErr2;
                        return;
                    }
                }

                try {
                    // On success the answer is replaced; if the processor throws, the default
                    // answer is kept and gets the message with the exception text.
                    answer = processor.ProcessXmlQuery(queryParams);
                    LogRequest(String.Format("Ответ:\n{0}\n\n", answer.ToString()));
                }
                catch(Exception ex) {
                    var ansErr3 = "ОШИБКА при обработке запроса.";
                    LogRequest(ansErr3);
                    answer.Msg = ansErr3 + " " + ex.Message;
                    throw;
                }
            } finally {
                HttpResponse.ContentType = "text/xml";
                HttpResponse.ContentEncoding = Encoding.UTF8;
                HttpResponse.SendChunked = false;
                var answerStr = answer.ToString();
                // This fallback keeps the response body from ever being empty.
                if (String.IsNullOrEmpty(answerStr))
                    answerStr = "Empty string";
                var buffer = Encoding.UTF8.GetBytes(answerStr);
                // The length is the UTF-8 byte count, not the character count, because chunked
                // sending is off; each Cyrillic character takes two bytes.
                HttpResponse.ContentLength64 = buffer.Length;

                HttpResponse.OutputStream.Write(buffer, 0, buffer.Length);
            }
        }
        catch (Exception ex) {
            // Reports exceptions rethrown above as well as any raised while writing the response.
            ErrorReporter.ReportError(this, ex,
                String.Format(
                    "Ошибка при обработке XML запроса клиента. hfaurhszae887"));
        }
    }
}
