using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;

static class IdisSharedClients
{
	/// <summary>
	/// Пытаемся получить опубликованный на этом компьютере ранее клиент опроса тревог с заданным именем
	/// </summary>
	public static bool TryGetAlarmSharedClient(ConnectionParameters conParams, string idisClientKey, 
		ExternalNetworkPortDescriptor portDescriptor, out IdisAlarmClient idisDvrAlarmClient)
	{
		// The factory runs only when no client is published under this key, so all callers with
		// the same key share one connection.
		idisDvrAlarmClient = IDIS_AlarmClientSharedObject.Get(idisClientKey, 
			() => new IdisAlarmClient(conParams, portDescriptor));

		// Connect runs on every call; for an already connected client it only returns true.
		return idisDvrAlarmClient.Connect();
	}

	/// <summary>
	/// Пытаемся получить опубликованный на этом компьютере ранее клиент опроса архива с заданным именем
	/// </summary>
	public static bool TryGetArchiveSharedClient(ConnectionParameters conParams, string idisClientKey,
		ExternalNetworkPortDescriptor portDescriptor, out IdisArchiveClient idisDvrArchiveClient)
	{
		idisDvrArchiveClient = IDIS_ArchiveClientSharedObject.Get(idisClientKey,
			() => IdisArchiveClient.CreateArchiveClient(conParams, portDescriptor));

		// The client is returned through the out parameter even when Connect fails.
		return idisDvrArchiveClient.Connect();
	}

	/// <summary>
	/// Разделяемый объект - клиент опроса тревог
	/// </summary>
	public class IDIS_AlarmClientSharedObject : SharedObject<IdisAlarmClient> { }

	/// <summary>
	/// Разделяемый объект - клиент опроса архива
	/// </summary>
	public class IDIS_ArchiveClientSharedObject : SharedObject<IdisArchiveClient> { }
}
