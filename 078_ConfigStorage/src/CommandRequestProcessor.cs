/*
 * Handles authenticated "command" requests by turning query parameters into a command run. The
 * command name comes from the "type" query parameter and is resolved through
 * RequestProcessorLocator. The resolved CommandProcessor is initialised with the authenticated
 * user and every query parameter as an argument, then validated. It is either executed with the
 * local CommandContext or passed to RemoteCommandDispatcher. A ResponseSender built per request
 * writes every outcome, so TryPrepareCommand must run first: it sets both _responseSender and
 * _commandProcessor, which ExecuteRequest then relies on.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.Core;
using Gardalor.Library;
using ConfigStorage.RequestProcessors;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "command", RequestProcessorType = typeof(CommandRequestProcessor))]
class CommandRequestProcessor : RawRequestProcessor
{
    /// <summary>
    /// Taken from the command context in the constructor rather than injected separately.
    /// </summary>
    private readonly Gardalor.IMcLogger _logger;

    /// <summary>
    /// Per-request state filled by TryPrepareCommand; it stays null until that method has run.
    /// </summary>
    private CommandProcessor _commandProcessor;
    /// <summary>
    /// Stays 0 when the "networkId" parameter is absent or does not parse.
    /// </summary>
    private int _networkId;
    private ResponseSender _responseSender;

    private readonly IConfigServiceHost _serverProvidingService;
    private readonly CommandContext _commandProcessorExecContext;
    private readonly IServiceInitializer _configStorageService;
    private readonly RequestProcessorLocator _requestProcessorLocator;
    private readonly IAuthorizator _authorizator;

    public CommandRequestProcessor(IConfigServiceHost serverProvidingService, CommandContext commandProcessorExecContext, IServiceInitializer configStorageService, RequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator)
    {
        // Only this dependency is null-checked; the context is dereferenced for its Logger right
        // below, so it must be non-null as well.
        if (serverProvidingService == null)
        {
            throw new ArgumentNullException(nameof(serverProvidingService));
        }

        _serverProvidingService = serverProvidingService;
        _commandProcessorExecContext = commandProcessorExecContext;
        _requestProcessorLocator = requestProcessorLocator;
        _authorizator = authorizator;
        _configStorageService = configStorageService;

        _logger = _commandProcessorExecContext.Logger;
    }

    /// <summary>
    /// Disables keep-alive and chunked transfer, sets UTF-8 and allows any origin;
    /// ApplyResponseSettings is called only after all four settings are in place.
    /// </summary>
    protected override void ConfigureResponseHeaders()
    {
        base.GetResponse().SetKeepAlive(false);
        base.GetResponse().SetSendChunked(false);
        base.GetResponse().SetContentEncoding(Encoding.UTF8);
        base.GetResponse().AddHeader("Access-Control-Allow-Origin", "*");
        base.ApplyResponseSettings();
    }

    public override void ExecuteRequest()
    {
        object result;
        try
        {
            // On false a rejection response has already been sent, so nothing more is written
            // here.
            if (!TryPrepareCommand())
            {
                return;
            }
            // Processors flagged to execute on the target server run directly with the local
            // context; all others go through a dispatcher that also receives the caller's auth
            // info.
            if (_commandProcessor.ExecuteOnTargetServer)
            {
                result = _commandProcessor.Execute(_commandProcessorExecContext);
            }
            else
            {
                // A new dispatcher is built for each request from the two services held by this
                // processor.
                var executor = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
                result = executor.ExecuteCommand(_commandProcessor, _commandProcessorExecContext, base.GetAuthInfo());
            }
        }
        catch (Exception ex)
        {
            // An error response is chosen by exception type before rethrowing, so the client gets
            // a reply and the caller still sees the exception.
            _logger.LogInfo(string.Format("Произошла ошибка при обработке запроса {0}.", (object)base.GetRequest().GetRawUrl()));
            if (ex is ClientNotFoundExecuteException)
            {
                _responseSender.SendClientNotFound();
            }
            else
            {
                _responseSender.SendInternalError();
            }
            throw;
        }
        // Reached only when preparation succeeded and execution did not throw.
        _responseSender.SendResult(result);
        _logger.LogInfo(string.Format("Запрос {0} успешно обработан.", (object)base.GetRequest().GetRawUrl()));
    }

    /// <summary>
    /// Returns true only when the command name is present, resolves to a processor and its
    /// arguments validate; each failing step logs the URL, sends its own rejection and returns
    /// false.
    /// </summary>
    private bool TryPrepareCommand()
    {
        var type = GetCommandType();
        // Created before any check so that every rejection path below can respond.
        _responseSender = CreateResponseSender();
        // A missing "type" parameter yields null here, so it is rejected the same way as an empty
        // or whitespace name.
        if (string.IsNullOrWhiteSpace(type))
        {
            _logger.LogInfo(string.Format("Запрос {0} отклонен. Неизвестная команда.", (object)base.GetRequest().GetRawUrl()));
            _responseSender.SendUnknownCommand();
            return false;
        }
        HttpLog.LogComment("HttpExternalCommand", new string[] { type });
        // TryParse writes 0 on failure, so "networkId=abc" leaves _networkId at 0 instead of
        // throwing.
        if (base.GetQueryParameters().ContainsKey("networkId"))
        {
            Int32.TryParse(base.GetQueryParameters()["networkId"], out _networkId);
        }
        try
        {
            _commandProcessor = CreateCommandProcessor(type);
        }
        catch (ServiceResolveException)
        {
            _logger.LogInfo(string.Format("Запрос {0} отклонен. Неизвестная команда.", (object)base.GetRequest().GetRawUrl()));
            _responseSender.SendUnknownCommand();
            return false;
        }
        if (_commandProcessor.ValidateArguments())
        {
            return true;
        }
        _logger.LogInfo(string.Format("Запрос {0} отклонен. Неверные аргументы.", (object)base.GetRequest().GetRawUrl()));
        _responseSender.SendInvalidArguments();
        return false;
    }

    /// <summary>
    /// Lowercases with the invariant culture, so "Status" and "STATUS" both resolve as "status";
    /// returns null when "type" is absent.
    /// </summary>
    private string GetCommandType()
    {
        string value;
        if (!base.GetQueryParameters().TryGetValue("type", out value))
        {
            return null;
        }
        return value.ToLowerInvariant();
    }

    private CommandProcessor CreateCommandProcessor(String commandType)
    {
        // Resolution must succeed before initialisation; a resolve failure surfaces to
        // TryPrepareCommand as ServiceResolveException.
        CommandProcessor commandProcessor = this._requestProcessorLocator.ResolveCommandProcessor(commandType);
        commandProcessor.InitCommandProcessor(this._authorizator.TryGetAuthenticatedUser(base.GetAuthInfo()), this.GetCommandArguments());
        return commandProcessor;
    }

    private ResponseSender CreateResponseSender()
    {
        // The base SendResponse method becomes the sender's writer, and the query parameters and
        // the request's Accept type are passed along with it.
        return ResponseSender.Create(new Action<HttpStatusCode, string, string>(base.SendResponse), base.GetQueryParameters(), base.GetRequest().GetAcceptType());
    }

    private System.Collections.Generic.IEnumerable<CommandArgument> GetCommandArguments()
    {
        // Every query parameter becomes an argument, "type" and "networkId" included; Select is
        // deferred, so pairs are read only when the processor enumerates them.
        return base.GetQueryParameters().Select(pair => new CommandArgument(pair.Key, pair.Value));
    }
}
