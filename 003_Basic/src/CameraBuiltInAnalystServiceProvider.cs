using System;

/// <summary>
/// A camera's service that also runs the analysts built into the camera, started and stopped by the analyst's
/// id.
/// </summary>
public abstract class CameraBuiltInAnalystServiceProvider
{
	public abstract void StartCameraBuiltInAnalyst(Guid analystId);

	public abstract void StopCameraBuiltInAnalyst(Guid analystId);
}
