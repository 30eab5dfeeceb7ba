using System;
using Gardalor.Network.WebSockets.Dto;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// Makes the server's messages to a web-socket client: successes with their parameters as JSON, errors
    /// with their message and reason, and acknowledgements.
    /// </summary>
    public interface CommandResponseFactory
    {
        CommandResponse CreateSuccessResponse(Guid requestId, CommandType commandType, SuccessParams responseParams, JsonSerializerSettings serializerSettings);

        CommandResponse CreateErrorMessage(string message, BaseClientCommand correspondedCommand);

        CommandResponse CreateErrorMessage(string message, CommandType commandType);

        CommandResponse CreateErrorMessage(Guid requestId, CommandType commandType, string message);

        CommandResponse CreateAckMessage();

        CommandResponse CreateAckMessage(BaseClientCommand command);

        CommandResponse CreateAckMessage(Guid requestId, CommandType commandType);

        CommandResponse CreateHttpDeniedMessage();

        CommandResponse CreateEmptySuccessMessage(BaseClientCommand command);

        CommandResponse CreateStreamNotFoundMessage(Guid requestId, CommandType commandType);

        CommandResponse CreateConnectionLimitMessage(Guid requestId);

        CommandResponse CreateUserBlockedMessage(Guid requestId);

        CommandResponse CreateAccessForbiddenMessage(Guid requestId);

        CommandResponse CreateAuthorizedCommand(BaseClientCommand authorizeCommand);

        CommandResponse CreateAuthorizationFailedCommand(BaseClientCommand authorizeCommand);

        CommandResponse CreateTranscodingNotAllowedCommand(Guid requestId);
    }
}
