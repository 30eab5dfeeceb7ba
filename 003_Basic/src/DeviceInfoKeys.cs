/// <summary>
/// Keys for standard UPnP device description fields in the additional parameters.
/// </summary>
public class DeviceInfoKeys
{
    // стандартные (regular) названия тэгов с UPnP

    // Название устройства
    public const string FriendlyName = "FriendlyName";

    // Описание устройства
    public const string Description = "Description";

    // Модель устройства
    public const string ModelNumber = "ModelNumber";

    // Описание модели устройства
    public const string ModelDescription = "ModelDescription";

    // Базовый адрес, на котором размещен локальный HTTP-сервер
    public const string BaseUrl = "BaseUrl";
}
