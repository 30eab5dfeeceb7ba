/*
 * Client command whose only added payload is the analytics camera to create.
 */
using Gardalor.ClientServer.WebSockets;
using Gardalor.VideoAnalyticsServer;
using System;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    class CreateVideoAnalyticsServerCameraCommand : BaseClientCommand
    {
        public AnalyticsCameraInfo CameraInfo { get; set; }
    }
}
