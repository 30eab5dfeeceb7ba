/*
 * Answers the unauthenticated "status" request with plain text sent as 200 OK. The text has the
 * configuration name (or a not-configured message), the localized server state, the server init
 * time in local time and a fixed version string. GetLocalizedDescription turns the state enum into
 * its Description attribute text, falling back to the member name, and translates it through the
 * localization manager.
 */
using System;
using System.ComponentModel;
using System.Text;
using Gardalor.Config;
using System.Net;

namespace Gardalor.ClientServer
{
    using Localization = global::Localization;
    [RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "status", RequestProcessorType = typeof(StatusRequestProcessor))]
    class StatusRequestProcessor : RequestProcessorBase
    {
        private readonly IGeneralConfigParamsReader _generalConfigParams;
        private readonly ServerStateHolder _serverStatesManager;
        
        public StatusRequestProcessor(
          IGeneralConfigParamsReader generalConfigParams,
          ServerStateHolder serverStatesManager)
        {            
            _generalConfigParams = generalConfigParams;
            _serverStatesManager = serverStatesManager;
        }

        public override void Process()
        {
            var msgSB = new StringBuilder();

            
            // Имя конфигурации
            string configName = _generalConfigParams.ConfigExists ?
                _generalConfigParams.Name : Localization.Strings.ServerLib.HtmlServerNotConfigured;
            // The first three entries use AppendLine, so each sits on its own line.
            msgSB.AppendLine(String.Format("{0} {1}",
                Localization.Strings.BrirarelStatusInfo.MainWindow.ConfigurationName, configName));

            
            // Текущее состояние сервера
            string serverStateText = GetLocalizedDescription(_serverStatesManager.GetServerState());
            // The state comes from the state holder at the time of the request.
            msgSB.AppendLine(String.Format("{0} {1}",
                Localization.Strings.BrirarelStatusInfo.MainWindow.CurrentState, serverStateText));

            // Время инициализации сервера
            // переводим время инициализации в локальное для вывода оператору
            var softwareReleasePublicationDate = ServerContext.GetServerInitTime().ToLocalTime();
            msgSB.AppendLine(String.Format("{0} {1}",
                Localization.Strings.BrirarelStatusInfo.MainWindow.ServerInitTime, softwareReleasePublicationDate));

            
            // Версия сервера
            msgSB.AppendFormat("{0}: {1}", Localization.Strings.BrirarelStatusInfo.MainWindow.ServerVersion, "3.5.34");

            
            // The version entry is added with AppendFormat, so the text ends without a trailing
            // newline.
            var result = msgSB.ToString();
            SendResponse(HttpStatusCode.OK, result);



        }

        private static string GetLocalizedDescription(Enum c)
        {
            string fieldDescription = GetEnumDescription(c);
            // The text to translate is the Description attribute value, or the member name when no
            // attribute is present.
            return Localization.LocalizationManager.Instance.Translate(fieldDescription);
        }
             private static string GetEnumDescription(
              Enum graphValue)
        {
            // The enum field is found by the value's name, and its first DescriptionAttribute
            // wins. A member without one falls back to ToString.
            var fi = graphValue.GetType().GetField(graphValue.ToString());
            var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            
            if (attributes.Length > 0)
                return ((DescriptionAttribute)attributes[0]).Description;
            
            return graphValue.ToString();
        }
    }
}
