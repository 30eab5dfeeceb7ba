/*
 * Defines a session-based WCF contract through which a caller asks for a live or archive camera
 * window, giving its placement, the camera and the caller's process id.
 */
using System;
using System.ServiceModel;
using Gate.Common;

[ServiceContract (SessionMode = SessionMode.Required)]
public interface IWindowService
{
	/// <summary>
	/// Being one-way, the call returns without waiting for the window or any fault.
	/// </summary>
	[OperationContract (IsOneWay = true)]
	void ShowRealTimeWindow (WindowGeometry windowGeometry, CameraInfo cameraInfo, int observerProcessId);

	[OperationContract (IsOneWay = true)]
	void ShowArchiveWindow (WindowGeometry windowGeometry, CameraInfo cameraInfo, DateTime archiveStartTimeUtc, int observerProcessId);
}
