using Gardalor.IpDevices.PTZ;

/// <summary>
/// Интерфейс обертки устройств, реализующих протокол ONVIF
/// </summary>
public interface PtzControllerFactory
{
	/// <summary>
	/// Создает объект, реализующий интерфейс <see cref="IPtzController" />,
	/// для работы с порт-урыми камерами по протоколу ONVIF
	/// </summary>
	/// <returns>Объект, реализующий интерфейс <see cref="IPtzController" /> </returns>
	IPtzController CreatePtzController();
}
