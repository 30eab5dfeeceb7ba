/*
 * Tries to turn a core event for a request and command type into a command response in the given
 * event format, using the try-pattern.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;

internal interface IResponseBuilder : IService
{
    bool TryConstructResponse(Guid requestId, CommandType commandType, CoreEvent coreEvent, EventFormat eventFormat, out CommandResponse response);
}
