/*
 * Answers a client's query on whether its version may work with this server, without requiring
 * authentication. ProcessXmlQuery requires client_version and treats client_type as optional. The
 * client is allowed when its version string equals the server's, ignoring case, or when
 * AutoUpdateChecker reports that no update is required. The reply also carries fixed
 * format-version fields and the server version, and the IFrameLog members send its log lines to
 * the "AutoUpdate" logger unchanged.
 */
using System;
using Gardalor.Util;
using Gardalor.Config;

namespace Gardalor.ClientServer.XmlProcessors
{
    /// <summary>
    /// Обработчик запроса, проверяющего соответствие версии клиента разрешенным серверу
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    internal class CheckClientVersionQueryProcessor : XmlQueryProcessor, IFrameLog
    {
        static IMcLogger logger = LoggerFactory.LogInstanceFor("AutoUpdate");
        public CheckClientVersionQueryProcessor(string queryName)
            : base(queryName)
        {
        }

        public override bool NeedAuth { get { return false; } }

        public override XmlQueryResult ProcessXmlQuery(dynamic queryParams)
        {
            string rawClientVersion = queryParams.client_version;
            string rawClientArchitecture = queryParams.client_type ?? string.Empty;
            // A missing or empty version throws before any result is built; a missing client_type
            // only leaves that part of the message blank.
            if (string.IsNullOrEmpty(rawClientVersion))
                throw new GardalorException("Не задано поле client_version");
            XmlQueryResult result = new XmlQueryResult(queryName, true, "", null);
            // Starts as true, so if the check throws, the client is reported as allowed.
            var isClientInAllowedVersion = true;
            string resultMessage = $"Client ({rawClientVersion} {rawClientArchitecture}) checked for updates. " +
                                   $"Results: ";
            try
            {
                var galsaVelVersion = AppVersion.GetCurrent().GetVersionString();
                // The exact-match test is tried first, so a client on the server's own version is
                // allowed without asking AutoUpdateChecker.
                isClientInAllowedVersion = 0 == string.Compare(galsaVelVersion, rawClientVersion, StringComparison.InvariantCultureIgnoreCase) || !AutoUpdateChecker.IsUpdateRequired(rawClientVersion);
                resultMessage += isClientInAllowedVersion
                    ? "Allowed"
                    : "FORBIDDEN";
                ErrorLogger.LogInfo(this, resultMessage);
            }
            catch (GardalorException)
            {
                // исключения из кода сервера - просто логируем
                ErrorLogger.LogInfo(this, resultMessage);
            }
            catch (Exception e)
            {
                ErrorLogger.LogInfo(this, resultMessage);
                ErrorLogger.LogException(this, e, "Не удалось получить информацию о разрешенных версиях клиента. Неизвестная ошибка. hf498ios7ds7");
            }

            // The field is "1" for allowed and "0" otherwise; the next two fields are fixed
            // strings, and the last is the running server version.
            result.AddField("is_allowed", isClientInAllowedVersion ? "1" : "0");
            result.AddField(AddressFormatter.DataBaseFormatVersion, "3.5.34");
            result.AddField(AddressFormatter.HttpClientVersion, "1.12");
            result.AddField(AddressFormatter.SupportedBrirarelVersion, AppVersion.GetCurrent().GetVersionString());

            result.Msg = resultMessage;

            return result;
        }
        IMcLogger IFrameLog.LoggerInstance => logger;

        string IFrameLog.GetFormattedLogStr(string info)
        {
            return info;
        }
    }
}
