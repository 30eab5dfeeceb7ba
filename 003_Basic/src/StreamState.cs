using System.Threading;
using Gardalor.IpDevices;

/// <summary>
/// Интерфейс, позволяющий получить информацию о возможностях устройства
/// </summary>
public interface StreamState
{
	/// <summary>
	/// asyncData carries the connection; cancellation arrives through cancellationToken.
	/// </summary>
	void Configure(CameraConnection asyncData, CancellationToken cancellationToken);
}
