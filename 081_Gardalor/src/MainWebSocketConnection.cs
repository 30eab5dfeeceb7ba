/*
 * Serves one client WebSocket connection under the /ws route: it authorizes the client, then
 * routes text messages as JSON commands and binary messages as frames. Authorization is tried once
 * from request headers when the socket opens, and otherwise from the first text message, which is
 * always parsed as an authorization command until one succeeds. The _isAuth flag, set by those
 * steps, decides whether later commands go to the command processors or back to authorization.
 * When the server config changes, a background task checks the transport policy again and
 * reauthorizes the stored credentials, closing the socket if either check fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.Network;
using Gardalor.Network.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Text;
using Gardalor.ActiveDirectory;
using Gardalor.CloudProviding;
using TaskUtility = Gardalor.Util.TaskUtility;

[RoutePrefix("/ws")]
internal partial class MainWebSocketConnection : WebSocketController, ConnectionController
{
    private readonly IAuthorizator _authorizator;
    private readonly ICommandProcessor _commandProcessorsStorage;
    private readonly CommandResponseFactory _commandResponseFactory;
    private readonly ICommonConfigController _commonConfigController;
    private readonly ConnectionManager _webSocketRawFramesDistributor;
    private readonly VideoServerProvider _videoServerProvider;
    private readonly CloudFrameReceiver _binaryFramesHandler;
    /// <summary>
    /// Credentials the authorizer checks, after any Active Directory conversion; in mobile service
    /// mode they are swapped for the first configured user's credentials.
    /// </summary>
    private AuthInfo _clientAuthInfo;
    /// <summary>
    /// Set only in mobile service mode, where it keeps the credentials the client actually sent.
    /// </summary>
    private AuthInfo _serverAuthInfo;
    /// <summary>
    /// Gates routing in OnMessageAsync and HandleBinaryPayload, and makes ReauthorizeOrClose do
    /// nothing while false.
    /// </summary>
    private bool _isAuth;
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("MainWebSocketConnection");

    public MainWebSocketConnection(
        ICommandProcessor commandProcessorsStorage,
        IAuthorizator authorizator,
        CommandResponseFactory commandResponseFactory,
        ICommonConfigController commonConfigController,
        ConnectionManager webSocketRawFramesDistributor,
        IExternalBinaryFramesProvider externalBinaryFramesProvider,
        VideoServerProvider videoServerProvider) : base(2621440)
    {
        _commandProcessorsStorage = commandProcessorsStorage;
        _authorizator = authorizator;
        _commandResponseFactory = commandResponseFactory;
        _commonConfigController = commonConfigController;
        _webSocketRawFramesDistributor = webSocketRawFramesDistributor;
        _videoServerProvider = videoServerProvider;
        // Unsubscribed in OnClosedAsync, so a closed connection no longer runs config-change
        // checks.
        _commonConfigController.ConfigOnServerChanged += OnConfigOnServerChanged;

        // Cloud frames are checked by their own start marker before any authorization check, so
        // this handler receives them even on an unauthorized connection.
        _binaryFramesHandler = new CloudFrameReceiver(this, externalBinaryFramesProvider, authorizator);
    }

    public AuthInfo GetAuthInfo()
    {
        return _clientAuthInfo;
    }

    public Guid GetClientId()
    {
        return CurrentContext.Client.ClientId;
    }

    public AuthInfo GetAuthorizedInfo()
    {
        return _serverAuthInfo;
    }

    private NetworkProtocol Protocol
    {
        get
        {
            return CurrentContext.IsSecure ? NetworkProtocol.WebSocketSecure : NetworkProtocol.WebSocket;
        }
    }

    public async Task SendResponseAsync(CommandResponse c)
    {
        var bytes = WebSocketMessageSerializer.Serialize(c);
        await SendAsync(bytes, true);
    }

    public Task CloseConnectionAsync(WebSocketCloseStatus a, string statusDescription)
    {
        return CloseAsync(a, statusDescription);
    }

    protected override async Task OnOpenedAsync()
    {
        // A plain ws connection is closed here when policy requires secure transport, and
        // header authorization is then skipped.
        if (await IsPayloadSendUnallowed())
            return;
        // A missing Authorization header returns false without closing, so the client can still
        // authorize by message; a present header that fails authorization closes the socket.
        _isAuth = await TryAuthorizeFromHeaders();
    }

    protected override async Task OnMessageAsync(byte[] command, WebSocketMessageType typeOfMessage)
    {
        BaseClientCommand clientCommand = null;
        try
        {
            if (typeOfMessage == WebSocketMessageType.Binary)
            {
                await HandleBinaryPayload(command);
                return;
            }

            var jsonStringMessage = Encoding.UTF8.GetString(command);

            // The first parse reads only the base command fields; the full JSON string is passed
            // on so the chosen handler can deserialize its own command type.
            clientCommand = (BaseClientCommand)JsonConvert.DeserializeObject(jsonStringMessage, typeof(BaseClientCommand));

            // Until authorization succeeds, every text message is handled as an auth attempt
            // whatever its type, and an Auth command after success runs authorization again.
            if (!_isAuth || clientCommand.CommandType == Gardalor.ClientServer.WebSockets.CommandType.Auth)
                _isAuth = await HandleAuthCommand(jsonStringMessage);
            else
                await _commandProcessorsStorage.ProcessCommand(clientCommand.CommandType, this).ProcessCommandAsync(jsonStringMessage);
        }
        catch (CommandProcessorNotFoundException ex)
        {
            _logger.LogException(ex, "Не смогли найти обработчик на команду от клиента.");
            // clientCommand is already parsed here, because the processor lookup only happens
            // after deserialization succeeds.
            await SendResponseAsync(_commandResponseFactory.CreateErrorMessage("unknown command", clientCommand));
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Ошибка при обработке команды: {clientCommand?.CommandType}");
            // When parsing itself failed, clientCommand is null and no error reply is sent, since
            // there is no command type to answer.
            if (clientCommand != null)
                await SendResponseAsync(_commandResponseFactory.CreateErrorMessage("unknown error while process command", clientCommand.CommandType));
        }
    }

    protected override async Task OnClosedAsync(WebSocketCloseStatus? closeStatus, string closeStatusDescription)
    {
        _binaryFramesHandler.Dispose();
        _commonConfigController.ConfigOnServerChanged -= OnConfigOnServerChanged;
        // The processor storage is shut down and then disposed here, so it is bound to this
        // connection's lifetime.
        await _commandProcessorsStorage.ShutdownAsync();
        ((IDisposable)_commandProcessorsStorage).Dispose();
    }

    private async Task HandleBinaryPayload(byte[] command)
    {
        if (_binaryFramesHandler.HasCorrectStartMarker(command))
        {
            _binaryFramesHandler.ProcessFrame(command);
        }
        else if (_isAuth)
        {
            // On an authorized connection, binary messages without either marker are ignored; a
            // new RawFrameHandler is built for each matching frame, and all of them feed the
            // shared ConnectionManager.
            if (command.Take(WebSocketRawFrameSerializer.FrameHeader.Length).SequenceEqual(WebSocketRawFrameSerializer.FrameHeader))
            {
                var rawFrameHandler = new RawFrameHandler(_webSocketRawFramesDistributor);
                await rawFrameHandler.ProcessFrameAsync(command);
            }
        }
        else
        {
            // Binary data that is not a cloud frame, sent before authorization, ends the
            // connection.
            await CloseConnectionAsync(WebSocketCloseStatus.ProtocolError, "incorrect authorization command.");
        }
    }

    private async Task<bool> HandleAuthCommand(string jsonMessage)
    {
        AuthStatus authorizationStatus = AuthStatus.Denied;
        AuthorizeCommand authorizeCommand = null;
        try
        {
            authorizeCommand = JsonConvert.DeserializeObject<AuthorizeCommand>(jsonMessage);
            // The client id and type are stored on the context before the status is known, so they
            // are set even when authorization is later denied.
            CurrentContext.Client.ClientId = authorizeCommand.AuthorizeCommandParameters.ClientId;
            CurrentContext.Client.ClientType =
                authorizeCommand.AuthorizeCommandParameters
                    .ClientType;
            var authInfo = authorizeCommand.AuthorizeCommandParameters.AuthInfo;
            authorizationStatus = GetAuthorizationStatus(authInfo);
        }
        catch (Exception ex)
        {
            // Any parse or authorization error leaves the status at Denied; if parsing itself
            // failed, authorizeCommand stays null and the close reason becomes "incorrect
            // authorization command.".
            _logger.LogException(ex, "Error while processing authorization command");
        }

        return await AuthorizeConnection(authorizationStatus, authorizeCommand);
    }

    private async Task ReauthorizeOrClose()
    {
        if (!_isAuth)
            return;

        // Uses the stored _clientAuthInfo, already converted, so the same credentials are checked
        // against the new config.
        var authorizeResult = _authorizator.AuthorizeUser(_clientAuthInfo, CurrentContext.Client);
        var authCommand = CreateAuthCommand(authorizeResult.AuthStatus);
        if (authorizeResult.AuthStatus != AuthStatus.Authorized)
        {
            await SendResponseAsync(authCommand);
            await CloseConnectionAsync((WebSocketCloseStatus)4000, string.Empty);
            return;
        }

        // Even when authorization passes, a connection with a non-empty TranscodedStreamId is
        // closed normally if the user's group does not explicitly allow transcoded video; a null
        // group flag counts as not allowed.
        if (authorizeResult.User != null && TranscodedStreamId != Guid.Empty
            && authorizeResult.User.Group.CanGetTranscodedVideoFromMobileServer != true)
        {
            var response = _commandResponseFactory.CreateTranscodingNotAllowedCommand(Guid.NewGuid());
            await SendResponseAsync(response);
            await CloseConnectionAsync(WebSocketCloseStatus.NormalClosure, string.Empty);
        }
    }

    private async Task<bool> TryAuthorizeFromHeaders()
    {
        string authorization;
        CurrentContext.Headers.TryGetValue("Authorization", out authorization);
        if (authorization == null)
            return false;

        string userType;
        CurrentContext.Headers.TryGetValue("UserType", out userType);
        var authInfo = AuthInfoFactory.Create(authorization, userType);
        var authorizationStatus = GetAuthorizationStatus(authInfo);
        return await AuthorizeConnection(authorizationStatus, null);
    }

    private async Task<bool> AuthorizeConnection(AuthStatus authStatus, AuthorizeCommand authorizeCommand = null)
    {
        // The auth response is always sent before the socket is closed on failure, so the client
        // gets the reason first.
        var authCommand = CreateAuthCommand(authStatus, authorizeCommand);
        await SendResponseAsync(authCommand);

        if (authStatus == AuthStatus.Authorized)
        {
            // On success the Load processor is requested at once for this connection.
            _commandProcessorsStorage.ProcessCommand(Gardalor.ClientServer.WebSockets.CommandType.Load, this);
            return true;
        }

        var authorizationError =
            authorizeCommand == null ? "incorrect authorization command." : "authorization failed.";
        await CloseConnectionAsync(WebSocketCloseStatus.ProtocolError, authorizationError);
        return false;
    }

    private CommandResponse CreateAuthCommand(AuthStatus authStatus, AuthorizeCommand authorizeCommand = null)
    {
        // Header-based and config-change authorization have no request, so a placeholder Auth
        // command with a fresh RequestId gives the response something to answer.
        if (authorizeCommand == null)
        {
            authorizeCommand = new AuthorizeCommand
            {
                RequestId = Guid.NewGuid(),
                CommandType = Gardalor.ClientServer.WebSockets.CommandType.Auth
            };
        }

        CommandResponse response;
        switch (authStatus)
        {
            case AuthStatus.Authorized:
                response = _commandResponseFactory.CreateAuthorizedCommand(authorizeCommand);
                break;
            case AuthStatus.LicenseLimitExceeded:
                response = _commandResponseFactory.CreateConnectionLimitMessage(authorizeCommand.RequestId);
                break;
            case AuthStatus.UserBlocked:
                response = _commandResponseFactory.CreateUserBlockedMessage(authorizeCommand.RequestId);
                break;
            default:
                response = _commandResponseFactory.CreateAuthorizationFailedCommand(authorizeCommand);
                break;
        }

        return response;
    }

    private async Task<bool> IsPayloadSendUnallowed()
    {
        // True only when policy requires secure transport for internal clients and the socket is
        // plain ws; wss connections always pass.
        var isWebSocketCommand = (_commonConfigController.GetCommonConfig().OnlySecureConnectionsAllowedForInternalClients
            && Protocol == NetworkProtocol.WebSocket);
        if (isWebSocketCommand)
        {
            var authCommand = _commandResponseFactory.CreateHttpDeniedMessage();
            await SendResponseAsync(authCommand);

            await CloseConnectionAsync(WebSocketCloseStatus.ProtocolError, "http denied.");
            return true;
        }

        return false;
    }

    private AuthStatus GetAuthorizationStatus(AuthInfo authInfo)
    {
        // Stored as a side effect, which ReauthorizeOrClose later relies on.
        _clientAuthInfo = PasswordEncoder(authInfo);

        var isServiceMode = ArchiveFlags.IsServiceMode();
        if (_videoServerProvider.IsServerMobile && isServiceMode)
        {
            _serverAuthInfo = _clientAuthInfo;
            // First() throws when the configured user list is empty; HandleAuthCommand catches
            // that as Denied, but on the header path the exception passes out of OnOpenedAsync.
            var defaultUser = _commonConfigController.GetCommonConfig().Users.First();
            _clientAuthInfo = defaultUser.GetAuthInfo();
            return AuthStatus.Authorized;
        }

        var authorizeResult = _authorizator.AuthorizeUser(_clientAuthInfo, CurrentContext.Client);
        return authorizeResult.AuthStatus;
    }

    /// <summary>
    /// Active Directory credentials are turned into DomainUser credentials: the Base64 password is
    /// decoded, encrypted, and the user type is changed; all other user types are returned
    /// unchanged.
    /// </summary>
    static AuthInfo PasswordEncoder(AuthInfo authInfo)
    {
        if (authInfo.UserType != UserType.ActiveDirectory)
            return authInfo;

        var encodedPassword = ActiveDirectoryUser.GetEncryptedPassword(BlobFormatter.DecodeBase64(authInfo.Password));
        var adAuthInfo = new AuthInfo
        {
            UserName = authInfo.UserName,
            Password = encodedPassword,
            UserType = UserType.DomainUser
        };
        return adAuthInfo;
    }

    private void OnConfigOnServerChanged()
    {
        // The checks run on a launched task, so the config event handler returns without waiting
        // for sends or closes.
        TaskUtility.TaskLauncher.LaunchTask(RunConnectionChecks,
            "Exception during task execution");
    }

    private async Task RunConnectionChecks()
    {
        // The transport policy is checked first; if it closes the socket, reauthorization is
        // skipped.
        if (await IsPayloadSendUnallowed())
            return;

        await ReauthorizeOrClose();
    }
}
