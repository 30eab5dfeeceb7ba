/*
 * Builds the CommandResponse objects the server sends to clients. Success and error replies get a
 * payload made by serializing a SuccessResponse or ErrorResponse with Newtonsoft.Json and encoding
 * the text as UTF-8. That gives {"success":…} or {"error":{"message":…,"reason":…}}, while acks
 * carry no payload at all. Replies to a command echo its request id and command type so the client
 * can match them. Messages not tied to a command use Guid.NewGuid() or a caller-supplied id,
 * together with CommandType.None.
 */
using System;
using System.Text;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Newtonsoft.Json;

internal partial class ResponseHelperService : IService, CommandResponseFactory
{
    /// <summary>
    /// Only this method passes caller-supplied settings to the serializer. Every other payload in
    /// this file is serialized with null settings, which leaves Newtonsoft.Json on its defaults.
    /// </summary>
    public CommandResponse CreateSuccessResponse(Guid requestId, CommandType commandType, SuccessParams responseParams, JsonSerializerSettings serializerSettings)
    {
        var successResponse = new SuccessResponse()
        {
            SuccessParams = responseParams
        };

        var responsePayload = SerializeToBytes(successResponse, serializerSettings);
        
        return new CommandResponse(requestId, commandType, MessageCode.Success, responsePayload);
    }

    public CommandResponse CreateErrorMessage(string message, BaseClientCommand correspondedCommand)
    {
        var payload = GetErrorPayload(message);
        var messageCode = MessageCode.Error;
        return new CommandResponse(
            correspondedCommand.RequestId,
            correspondedCommand.CommandType,
            messageCode,
            payload);
    }
    
    /// <summary>
    /// This overload uses a new request id, so the client cannot tie the error to any request it
    /// sent. The BaseClientCommand and Guid overloads keep that correlation.
    /// </summary>
    public CommandResponse CreateErrorMessage(string message, CommandType commandType)
    {
        var payload = GetErrorPayload(message);
        var messageCode = MessageCode.Error;
        
        return new CommandResponse(
            Guid.NewGuid(),
            commandType,
            messageCode,
            payload);
    }
    
    public CommandResponse CreateErrorMessage(
        Guid requestId,
        CommandType commandType,
        string message)
    {
        var payload = GetErrorPayload(message);

        return new CommandResponse(requestId, commandType, MessageCode.Error, payload);
    }

    /// <summary>
    /// The constructor gets no payload argument, so the ack carries only header fields. The fresh
    /// id and CommandType.None mean it answers no particular command.
    /// </summary>
    public CommandResponse CreateAckMessage()
    {
        return new CommandResponse(
            Guid.NewGuid(),
            CommandType.None,
            MessageCode.Ack);
    }

    /// <summary>
    /// ErrorReason.HttpDenied lets a client tell this refusal apart from a generic error, which
    /// carries ErrorReason.None.
    /// </summary>
    public CommandResponse CreateHttpDeniedMessage()
    {
        var payload = GetErrorPayload("Http connection denied.", ErrorReason.HttpDenied);

        return new CommandResponse(
            Guid.NewGuid(), 
            CommandType.None,
            MessageCode.Error,
            payload);
    }

    public CommandResponse CreateAckMessage(BaseClientCommand command)
    {
        return new CommandResponse(command.RequestId, command.CommandType, MessageCode.Ack); 
    }

    public CommandResponse CreateAckMessage(Guid requestId, CommandType commandType)
    {
        return new CommandResponse(requestId, commandType, MessageCode.Ack); 
    }

    /// <summary>
    /// Replies with an empty SuccessParams under MessageCode.Ok, not the MessageCode.Success that
    /// CreateSuccessResponse uses. Clients therefore see a different code for these two kinds of
    /// success.
    /// </summary>
    public CommandResponse CreateEmptySuccessMessage(BaseClientCommand command)
    {
        var successResponse = new SuccessResponse()
        {
            SuccessParams = new SuccessParams()
        };

        var payload = SerializeToBytes(successResponse, null);
        var messageCode = MessageCode.Ok;

        return new CommandResponse(command.RequestId, command.CommandType, messageCode, payload);
    }
    
    public CommandResponse CreateStreamNotFoundMessage(Guid requestId, CommandType commandType)
    {
        var payload = GetErrorPayload("Stream not found.");

        return new CommandResponse(requestId, commandType, MessageCode.Error, payload);
    }

    /// <summary>
    /// This refusal and the two methods below set CommandType.None but keep the caller's request
    /// id. Each also attaches its own ErrorReason.
    /// </summary>
    public CommandResponse CreateConnectionLimitMessage(Guid requestId)
    {
        var payload = GetErrorPayload(
            "Limit of client connection reached.", 
            ErrorReason.ClientConnectionLimitReachedError);
        
        return new CommandResponse(
            requestId,
            CommandType.None,
            MessageCode.Error,
            payload);
    }

    public CommandResponse CreateUserBlockedMessage(Guid requestId)
    {
        var payload = GetErrorPayload("User blocked.", ErrorReason.UserBlocked);

        return new CommandResponse(
            requestId,
            CommandType.None,
            MessageCode.Error,
            payload);
    }

    public CommandResponse CreateAccessForbiddenMessage(Guid requestId)
    {
        var payload = GetErrorPayload("Access forbidden.", ErrorReason.AccessForbidden);

        return new CommandResponse(
            requestId,
            CommandType.None,
            MessageCode.Error,
            payload);
    }

    /// <summary>
    /// Shared by every error builder here. When a caller gives only a message, as
    /// CreateStreamNotFoundMessage does, reason defaults to ErrorReason.None.
    /// </summary>
    private byte[] GetErrorPayload(string message, ErrorReason reason = ErrorReason.None)
    {
        var errorResponse = new ErrorResponse()
        {
            ErrorParams = new ErrorParams()
            {
                Message = message,
                Reason = reason
            }
        };

        return SerializeToBytes(errorResponse, null);
    }

    private byte[] SerializeToBytes(SuccessResponse successResponse, JsonSerializerSettings serializerSettings)
    {
        // The cast to object is what routes this call to the general overload. Without it,
        // overload resolution would pick this SuccessResponse overload again and recurse until the
        // stack overflows.
        return SerializeToBytes((object) successResponse, serializerSettings);
    }

    private byte[] SerializeToBytes(object value, JsonSerializerSettings serializerSettings)
    {
        var jsonString = JsonConvert.SerializeObject(value, serializerSettings);
        return Encoding.UTF8.GetBytes(jsonString);
    }
}
