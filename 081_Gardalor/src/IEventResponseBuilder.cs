/*
 * Declares a try-pattern builder that turns a core event into a response for a request, command
 * type and event format.
 */
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;
using System;

internal interface IEventResponseBuilder : IService
{
    bool TryConstructResponse(Guid requestId, CommandType commandType, CoreEvent coreEvent, EventFormat eventFormat, out IEventResponse response);
}
