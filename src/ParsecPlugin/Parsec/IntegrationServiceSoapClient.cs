using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ParsecPlugin.Parsec.Exceptions;
using ParsecPlugin.Settings.GeneralSettings;
using ParsecService;
using BasicHttpBinding = System.ServiceModel.BasicHttpBinding;

namespace ParsecPlugin.Parsec
{
  /// <summary>
  ///   Обертка над сгенерированным сервис-референсом по WSDL-схеме (IntegrationService.asmx?WSDL).
  /// </summary>
  internal class IntegrationServiceSoapClient
  {
    #region Constructors

    /// <summary>
    ///   Создает экземпляр клиента IntegrationService для работы с ParsecGeneral.
    /// </summary>
    /// <param name="serverAddress"> Адрес сервера ParsecGeneral. </param>
    /// <param name="serverPort"> Порт сервера ParsecGeneral, к которому произойдет подключение. </param>
    public IntegrationServiceSoapClient(string serverAddress, int serverPort)
      : this($"http://{serverAddress}:{serverPort}")
    {
    }

    /// <summary>
    ///   Создает экземпляр клиента IntegrationService для работы с ParsecGeneral.
    /// </summary>
    /// <param name="serverAddress"> Адрес сервера ParsecGeneral, к которому произойдет подключение. </param>
    public IntegrationServiceSoapClient(string serverAddress)
    {
      var binding = GetHttpBinding();
      var endpointAddress =
        new EndpointAddress($"{serverAddress}/IntegrationService/IntegrationService.asmx");

      IntegrationService = new ParsecService.IntegrationServiceSoapClient(binding, endpointAddress);
    }

    private static BasicHttpBinding GetHttpBinding()
    {
      // Raises the reply size limit to 16 MiB (16 777 216 bytes) so large replies are not
      // rejected. A default that is already larger is left as it is.
      const int length = 16 * 1024 * 1024;
      var binding = new BasicHttpBinding { Name = "basicHttpBinding" };
      if (binding.MaxReceivedMessageSize < length)
        binding.MaxReceivedMessageSize = length;

      // The open, receive, send and close timeouts all get the same one-minute value.
      var timeOut = TimeSpan.FromMilliseconds(60000);
      binding.OpenTimeout = timeOut;
      binding.ReceiveTimeout = timeOut;
      binding.SendTimeout = timeOut;
      binding.CloseTimeout = timeOut;
      return binding;
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Полный доступ к сервис-референсу.
    /// </summary>
    public ParsecService.IntegrationServiceSoapClient IntegrationService { get; }

    #endregion

    #region - GetDomains();

    /// <summary>
    ///   Получает список доменов.
    /// </summary>
    public async Task<IList<string>> GetDomains()
    {
      var response = await IntegrationService.GetDomainsAsync();
      // A null result from the server gives an empty list rather than null.
      var result = response.Body.GetDomainsResult?.Select(d => d.NAME).ToList();
      return result ?? new List<string>();
    }

    #endregion

    #region - OpenSession(DomainConnectionSettings domainConnectionSettings)

    /// <summary>
    ///   Открывает сессию на сервере ParsecGeneral с указанными параметрами.
    /// </summary>
    public async Task<DomainSessionManager> OpenSession(DomainConnectionSettings domainConnectionSettings)
    {
      var response = await IntegrationService.OpenSessionAsync(
        domainConnectionSettings.DomainName,
        domainConnectionSettings.UserName,
        domainConnectionSettings.Password);

      // Any nonzero result code counts as failure. The server's message is thrown as
      // ParsecException and no session wrapper is created.
      if (response.Body.OpenSessionResult.Result != 0)
        throw new ParsecException(response.Body.OpenSessionResult.ErrorMessage);

      return new DomainSessionManager(IntegrationService, response.Body.OpenSessionResult.Value.SessionID);
    }

    #endregion
  }
}
