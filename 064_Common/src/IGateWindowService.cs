/*
 * Session-bound WCF contract with two one-way calls that open a live or archived camera window at
 * a given geometry.
 */
using System;
using System.ServiceModel;

[ServiceContract(SessionMode = SessionMode.Required)]
public interface IGateWindowService
{
	/// <summary>
	/// Callers get no reply or fault back.
	/// </summary>
	[OperationContract(IsOneWay = true)]
	void ShowRealTimeWindow(Gate.Common.WindowGeometry windowGeometry,
		Gate.Common.CameraInfo cameraInfo, int observerProcessId);

	[OperationContract(IsOneWay = true)]
	void ShowArchiveWindow(Gate.Common.WindowGeometry windowGeometry,
		Gate.Common.CameraInfo cameraInfo, DateTime archiveStartTimeUtc, int observerProcessId);
}
