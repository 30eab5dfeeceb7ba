/*
 * Client keep-alive command with no fields beyond those of BaseClientCommand.
 */
using System;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class KeepAliveCommand : BaseClientCommand
    {
    }
}
