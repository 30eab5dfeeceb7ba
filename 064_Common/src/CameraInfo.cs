/*
 * Declares a bridge name constant and a session-based WCF contract whose one-way calls ask the
 * service to open a live or archive camera window.
 */
using System;
using System.ServiceModel;
using Gate.Common;

public static class BridgeConstants
{
    public const string GateBridgeName = "GateBridge";
}

[ServiceContract(SessionMode = SessionMode.Required)]
public interface IWindowService
{
    /// <summary>
    /// One-way calls return as soon as the message is sent, so callers get no reply and no service
    /// fault.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void ShowRealTimeWindow(WindowGeometry windowGeometry, CameraInfo cameraInfo, int observerProcessId);

    [OperationContract(IsOneWay = true)]
    void ShowArchiveWindow(WindowGeometry windowGeometry, CameraInfo cameraInfo, DateTime archiveStartTimeUtc, int observerProcessId);
}
