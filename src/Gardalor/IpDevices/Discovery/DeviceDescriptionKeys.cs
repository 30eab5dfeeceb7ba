namespace Gardalor.IpDevices.Discovery
{
	/// <summary>Описание полей UPnP-пакетов.</summary>
	public class DeviceDescriptionKeys
	{
	    /// <summary>Название устройства.</summary>
	    public const string FriendlyNameKey = "FriendlyName";
	    /// <summary>Описание устройства.</summary>
	    public const string DescriptionKey = "Description";
	    /// <summary>Модель устройства.</summary>
	    public const string ModelNumberKey = "ModelNumber";
	    /// <summary>Описание модели.</summary>
	    public const string ModelDescriptionKey = "ModelDescription";
	    /// <summary>Базовый URL-адрес для всех остальных путей.</summary>
	    public const string BaseUrlKey = "BaseUrl";
	}
}
