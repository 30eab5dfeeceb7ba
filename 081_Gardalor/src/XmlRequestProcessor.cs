/*
 * Serves raw requests whose body is an XML query. It reads the body as UTF-8, logs it with the
 * password hash masked, parses it as a dynamic document and picks a query processor by its
 * query_name. It checks credentials only if that processor needs them, then runs the processor.
 * Every exit from the inner try goes through the finally block, including the early returns and
 * the rethrown errors, and that block writes the current XmlQueryResult as a UTF-8 text/xml
 * response. Each instance takes a unique id from a shared counter, and that id tags all its log
 * lines.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.XmlProcessors;
using Gardalor.Config;
using Localization;

/// <summary>
/// Registration requires neither authentication nor a license, so credentials are checked per
/// query, only when the chosen query processor asks for them.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "xml", RequestProcessorType = typeof(XmlRequestProcessor))]
class XmlRequestProcessor : RequestProcessorBase
{
    /// <summary>
    /// Shared by all instances and only changed through Interlocked in AssignQueryId; it starts at
    /// 0, so the first request gets id 1.
    /// </summary>
    private static long _requestId;
    private static string _logName;
    private static readonly IMcLogger _loger;
    private long _uniqueRequestId;
    private readonly IAuthorizator _authorizator;
    private readonly ClientNetworkSystemFabric _archiveEventsReaderFactory;

    public long QueryId { get { return _uniqueRequestId; } }

    /// <summary>
    /// Runs once before first use, so every instance shares one in-memory log whose entries are the
    /// date, a newline, the message and a blank line.
    /// </summary>
    static XmlRequestProcessor()
    {
        _logName = "XmlQueries";
        LoggerFactory.InitializeNewLogFromMemory(_logName, "[%date]%n%message%n%n");
        _loger = LoggerFactory.GetLogger(_logName);
    }

    public XmlRequestProcessor(IAuthorizator authorizator, ClientNetworkSystemFabric archiveEventsReaderFactory)
    {
        _authorizator = authorizator;
        _archiveEventsReaderFactory = archiveEventsReaderFactory;
    }

    protected override void AssignQueryId()
    {
        // The atomic increment keeps ids distinct under concurrency: two threads finding the
        // counter at 5 get 6 and 7, never both 6.
        _uniqueRequestId = Interlocked.Increment(ref _requestId);
    }

    public override void ProcessRequest()
    {
        try
        {
            var requestString = string.Empty;
            using (var reader = new StreamReader(GetRequest().GetInputStream(), Encoding.UTF8))
            {
                requestString = reader.ReadToEnd();
            }
            // The body is logged only after masking, so the password hash never reaches the log as
            // sent.
            LogQueryMessage(string.Format("Новый запрос:\n{0}", MaskPassHash(requestString)));

            // The result exists before parsing so that the finally block has something to send
            // even when parsing fails.
            var result = new XmlQueryResult("", false, "", null);
            try
            {
                dynamic xmlQueryDoc;
                try
                {
                    xmlQueryDoc = DynamicXmlParser.CreateFromString(requestString, false);
                }
                catch (Exception)
                {
                    var err = "ОШИБКА. Неверная XML структура запроса. XML не корректен по форме.";
                    LogQueryMessage(err);
                    result.Msg = err;
                    // Rethrowing still runs the finally block, so the client gets this message,
                    // and the outer catch then logs the exception.
                    throw;
                }
                string user = xmlQueryDoc.server_login;
                string password = xmlQueryDoc.server_pass_hash;
                string queryType = xmlQueryDoc.query_name;
                dynamic xmlQueryParams = xmlQueryDoc.query_params;
                result.QueryName = queryType;

                // A new archive events reader is made for every request, and a null result means
                // no processor matches the query name.
                var queryProcessor = XmlQueryProcessor.GetXmlQueryProcessor(_archiveEventsReaderFactory.CreateArchiveEventsReader(), queryType);
                if (queryProcessor == null)
                {
                    var err = "Не найден обработчик для запроса.";
                    LogQueryMessage(err);
                    result.Msg = err;
                    // Returning still passes through the finally block, so the client receives the
                    // result with this message.
                    return;
                }

                if (queryProcessor.NeedAuth)
                {
                    var authInfo = new AuthInfo { UserName = user, Password = password };
                    var userAtt = _authorizator.TryGetAuthenticatedUser(authInfo);
                    if (userAtt == null)
                    {
                        // The anti-flood check runs on every failed login before the rejection is
                        // recorded.
                        CheckAntiFloodWhenIncorrectLoginOrPassword();
                        var err = "Запрос отклонен. Не найден указанный пользователь или пароль неверный.";
                        LogQueryMessage(err);
                        result.Msg = err;
                        return;
                    }
                }

                try
                {
                    // The result is replaced only if the processor returns; if it throws, the
                    // default result keeps the query name and gets the error text plus the
                    // exception message.
                    result = queryProcessor.ProcessXmlQuery(xmlQueryParams);
                    LogQueryMessage(string.Format("Ответ:\n{0}\n\n", result.ToString()));
                }
                catch (Exception ex)
                {
                    var err = "ОШИБКА при обработке запроса.";
                    LogQueryMessage(err);
                    result.Msg = err + " " + ex.Message;
                    throw;
                }
            }
            finally
            {
                GetResponse().SetContentType("text/xml");
                GetResponse().SetContentEncoding(Encoding.UTF8);
                GetResponse().SetSendChunked(false);

                var body = result.ToString();
                // An empty body is replaced by fixed text, so the response never has zero length.
                if (string.IsNullOrEmpty(body))
                {
                    body = "Empty string";
                }
                var data = Encoding.UTF8.GetBytes(body);
                // With chunking off, the length must be set before the body is written.
                GetResponse().SetContentLength64(data.Length);
                GetResponse().GetOutputStream().Write(data, 0, data.Length);
            }
        }
        catch (Exception ex)
        {
            // Catches errors from reading the body, the rethrows above and writing the response;
            // they are only logged.
            ErrorLogger.LogError(this, ex, "Ошибка при обработке XML запроса клиента. hfaurhszae887");
        }
    }

    protected void LogQueryMessage(string message)
    {
        // The QueryId prefix lets the lines of concurrent requests in the shared log be told
        // apart.
        _loger.LogInfo(string.Format("QueryID = {0}\r\n{1}", QueryId, message));
    }

    private static string MaskPassHash(string request)
    {
        // Keeps the prefix (the name followed by = and a quote, or by >) and replaces what
        // follows, up to the next quote or <, with ***: <server_pass_hash>abc</server_pass_hash>
        // becomes <server_pass_hash>***</server_pass_hash>, and server_pass_hash="abc" becomes
        // server_pass_hash="***".
        return Regex.Replace(request, "(server_pass_hash\\s*(?:=\\s*[\"']|>))[^\"'<]*", "$1***");
    }
}
