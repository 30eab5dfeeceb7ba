/*
 * Try-pattern builder that turns a CoreEvent into a ConstructedResponse for a given request id,
 * command type and event format.
 */
using System;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

internal interface IResponseBuilder : Gardalor.IService
{
    bool TryConstructResponse(Guid requestId, CommandType commandType, Gardalor.RealTimeFrameProviding.CoreEvent coreEvent, EventFormat eventFormat, out ConstructedResponse response);
}
