/*
 * Handles the authenticated "command" and "cmd" raw requests. The query's type parameter picks a
 * command processor from the locator, which is initialised with the authenticated user and the
 * query parameters and then validated. The processor runs locally or through a
 * RemoteCommandDispatcher, depending on its ExecuteOnTargetServer flag. A per-request
 * ResponseHandler writes the result or one of several error responses, and Process relies on
 * IsCommandCorrect having set both the writer and the processor.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Core;
using ConfigStorage.RequestProcessors;

[RawRequestProcessorRegInfo(RequestName = "command", NeedAuth = true,
RequestProcessorType = typeof(CommandRequestProcessor))]
internal class CommandRequestProcessor : RawRequestProcessorBase
{
    private readonly IMcLogger _logger;
    private CommandProcessor _commandProcessor;
    private int _networkId;
    /// <summary>
    /// Assigned in IsCommandCorrect right after the command name is read, and used by Process for
    /// both success and error responses.
    /// </summary>
    private ResponseHandler _responseWriter;
    private readonly IServiceInitializer _configStorageService;
    private readonly IConfigServiceHost _serverProvidingService;
    private readonly CommandContext _commandProcessorExecContext;
    private readonly IRequestProcessorLocator _requestProcessorLocator;
    private readonly IAuthorizator _authorizator;

    public CommandRequestProcessor(IConfigServiceHost serverProvidingService, CommandContext commandProcessorExecContext, IServiceInitializer configStorageService, IRequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator)
    {
        if (serverProvidingService == null)
        {
            throw new ArgumentNullException("serverProvidingService");
        }

        _serverProvidingService = serverProvidingService;
        _commandProcessorExecContext = commandProcessorExecContext;
        _requestProcessorLocator = requestProcessorLocator;
        _authorizator = authorizator;
        _configStorageService = configStorageService;
        _logger = _commandProcessorExecContext.Logger;
    }

    protected override void ConfigureResponse()
    {
        Response.SendChunked = false;
        Response.KeepAlive = false;
        Response.ContentEncoding = Encoding.UTF8;
        base.PreProcess();
    }

    public override void Process()
    {
        object rez;
        try
        {
            // A rejected command already has its response written by IsCommandCorrect, so Process
            // returns without writing anything more.
            if (!IsCommandCorrect())
                return;

            // A command flagged to run on the target server executes here with the shared context;
            // otherwise it goes to a RemoteCommandDispatcher together with this request's
            // AuthInfo.
            if (_commandProcessor.ExecuteOnTargetServer)
            {
                rez = _commandProcessor.Execute(_commandProcessorExecContext);
            }
            else
            {
                var executor = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
                rez = executor.ExecuteCommand(_commandProcessor, _commandProcessorExecContext, AuthInfo);
            }
        }
        catch (Exception e)
        {
            _logger.LogInfo(string.Format("Произошла ошибка при обработке запроса {0}.", Request.RawUrl));
            // A ClientNotFoundExecuteException gets its own response and any other exception gets
            // the generic error response; in both cases the exception is rethrown after the
            // response is written.
            if (e is ClientNotFoundExecuteException)
            {
                _responseWriter.WriteClientNotFoundResponse();
            }
            else
            {
                _responseWriter.WriteErrResponse();
            }

            throw;
        }
        // Reached only when no exception occurred, and it lies outside the try, so a failure
        // inside WriteResponse is not turned into an error response.
        _responseWriter.WriteResponse(rez);
        _logger.LogInfo(string.Format("Запрос {0} успешно обработан.", Request.RawUrl));
    }

    private bool IsCommandCorrect()
    {
        var commandName = GetCurCommandName();
        _responseWriter = CreateResponseWriter();

        if (string.IsNullOrWhiteSpace(commandName))
        {
            _logger.LogInfo(string.Format("Запрос {0} отклонен. Неизвестная команда.", Request.RawUrl));
            _responseWriter.WriteUndefCommandResponse();
            return false;

        }
        if (QueryParams.ContainsKey("networkId"))
        {
            // When networkId is present but not a valid integer, TryParse stores 0.
            int.TryParse(QueryParams["networkId"], out _networkId);
        }
        try
        {
            // A ServiceResolveException from the lookup gets the same undefined-command response
            // as a missing type parameter.
            _commandProcessor = GetCommandProcessor(commandName);
        }
        catch (ServiceResolveException)
        {
            _logger.LogInfo(string.Format("Запрос {0} отклонен. Неизвестная команда.", Request.RawUrl));
            _responseWriter.WriteUndefCommandResponse();
            return false;
        }

        if (!_commandProcessor.ValidateArguments())
        {
            _logger.LogInfo(string.Format("Запрос {0} отклонен. Неверные аргументы.", Request.RawUrl));
            _responseWriter.WriteValidateCommandResponse();
            return false;
        }

        return true;
    }
    /// <summary>
    /// Lower-cases the type value with the invariant culture, so "GetTime" and "gettime" pick the
    /// same processor. Returns null when the parameter is absent.
    /// </summary>
    private string GetCurCommandName()
    {
        string name;
        if (!QueryParams.TryGetValue("type", out name))
            return null;

        return name.ToLowerInvariant();
    }

    private CommandProcessor GetCommandProcessor(string name)
    {
        var commandProcessor = _requestProcessorLocator.CreateInstance(name);
        // All query parameters, including type and networkId, are passed as arguments, not only
        // the ones the command itself uses.
        commandProcessor.InitCommandProcessor(_authorizator.TryGetAuthenticatedUser(AuthInfo), CommandArguments);
        return commandProcessor;
    }

    private ResponseHandler CreateResponseWriter()
    {
        return ResponseHandler.Create(base.AddResponseHeader, QueryParams);
    }

    private IEnumerable<RequestArgument> CommandArguments
    {
        get
        {
            // Evaluated again on each access, producing a new sequence built from the current
            // QueryParams.
            return QueryParams.Select(pair => new RequestArgument(pair.Key, pair.Value));
        }

    }
}

/// <summary>
/// Registers the same handling under the request name "cmd"; the constructor only reorders its
/// parameters before calling the base.
/// </summary>
[RawRequestProcessorRegInfo(RequestName = "cmd", NeedAuth = true,
    RequestProcessorType = typeof(CmdRequestProcessor))]
internal class CmdRequestProcessor : CommandRequestProcessor
{
    public CmdRequestProcessor(IConfigServiceHost serverProvidingService,
        IServiceInitializer configStorageService, CommandContext commandProcessorExecContext, IRequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator)
        : base(serverProvidingService, commandProcessorExecContext, configStorageService, requestProcessorLocator, authorizator)
    {
    }
}
