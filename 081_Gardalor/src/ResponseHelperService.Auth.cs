using System;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

/// <summary>
/// The answers to a web-socket client's sign-in (MainWebSocketConnection) and the end of its transcoded stream.
/// </summary>
internal partial class ResponseHelperService
{
    public CommandResponse CreateAuthorizedCommand(BaseClientCommand authorizeCommand)
    {
        return CreateEmptySuccessMessage(authorizeCommand);
    }

    public CommandResponse CreateAuthorizationFailedCommand(BaseClientCommand authorizeCommand)
    {
        return CreateErrorMessage("Authorization failed.", authorizeCommand);
    }

    public CommandResponse CreateTranscodingNotAllowedCommand(Guid requestId)
    {
        return CreateErrorMessage(requestId, CommandType.None, "Transcoding not allowed.");
    }
}
