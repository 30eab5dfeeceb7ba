using System;

using UPNPLib;

/// <summary>
/// Устройство UPnP
/// </summary>
public class UpnpDeviceInfo : UpnpDeviceEventArgs
{
    /// <summary>
    /// This field is never assigned; the constructor copies values from rawDevice and keeps no
    /// reference to it.
    /// </summary>
    UPnPDevice device;

    ///<summary>
    /// Ссылка на расположение XML-документа,
    /// описывающего устройство.
    /// </summary>
    /// <remarks>
    /// Предоставляет доступ к информации о
    /// расположении документа, описывающего
    /// возможности устройства UPnP и его службы.
    /// Этот элемент является обяхательным для
    /// устройств UPnP. Если устройство не может
    /// предоставить описание устройства, оно
    /// не должно быть устройством UPnP.
    /// </remarks>
    public string DocumentUrl { get; set; }

    /// <summary>
    /// Ссылка URL записи на HTML-странице для
    /// устройства.
    /// </summary>
    public string PresentationUrl { get; set; }

    /// <summary>
    /// Удобное для пользователя название
    /// устройства.
    /// </summary>
    public string FriendlyName { get; set; }
    /// <summary>
    /// true — Для данного устройства имеются дочерние.
    /// false — Для данного устройства не имеются дочерние.
    /// </summary>
    public bool HasChildren { get; set; }
    /// <summary>
    /// true — Это корневое устройство.
    /// false — Это не корневое устройство.
    /// </summary>
    public bool IsRootDevice { get; set; }
    /// <summary>
    /// Краткое название для производителя устройства.
    /// </summary>
    public string ManufacturerName { get; set; }
    /// <summary>
    /// URL-Web-сайт производителя.
    /// </summary>
    public string ManufacturerUrl { get; set; }
    /// <summary>
    /// Краткое описание для модели устройства.
    /// </summary>
    public string ModelName { get; set; }
    /// <summary>
    /// Номер модели для модели устройства.
    /// </summary>
    public string ModelNumber { get; set; }
    /// <summary>
    /// URL-Web-сайт для конкретной модели.
    /// </summary>
    public string ModelUrl { get; set; }
    /// <summary>
    /// Серийный номер производителя устройства
    /// </summary>
    public string SerialNumber { get; set; }
    /// <summary>
    /// Полный путь устройства в UPNP.    
    /// </summary>
    public string UniqueDeviceName { get; set; }
    /// <summary>
    /// Категория устройства.
    /// </summary>
    public string DeviceCategory { get; set; }
    /// <summary>
    /// Расположение службы устройства.
    /// </summary>
    public string ServiceLocation { get; set; }


    /// <summary>
    /// Ограниченный конструктор
    /// </summary>
    public UpnpDeviceInfo()
    {

    }


    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="rawDevice">Объект ActiveX устройства</param>
    internal UpnpDeviceInfo(UPnPDevice rawDevice)
    {
        // Any property read that throws ends the copy at that point. The exception is logged, not
        // rethrown, so a partly filled object still reaches the handler.
        try
        {
            // The description document URL comes from a separate interface on the same COM object,
            // not from UPnPDevice itself.
            DocumentUrl = ((IUPnPDeviceDocumentAccess)rawDevice).GetDocumentURL();
            PresentationUrl = rawDevice.PresentationURL;
            // Description and Type are set here but are not declared in this class.
            Description = rawDevice.Description;
            FriendlyName = rawDevice.FriendlyName;
            HasChildren = rawDevice.HasChildren;
            IsRootDevice = rawDevice.IsRootDevice;
            ManufacturerName = rawDevice.ManufacturerName;
            ManufacturerUrl = rawDevice.ManufacturerURL;
            ModelName = rawDevice.ModelName;
            ModelNumber = rawDevice.ModelNumber;
            ModelUrl = rawDevice.ModelURL;
            SerialNumber = rawDevice.SerialNumber;
            Type = rawDevice.Type;
            // DeviceCategory and ServiceLocation are never assigned by this constructor, so they
            // stay null for discovered devices.
            UniqueDeviceName = rawDevice.UniqueDeviceName;
        }
        catch (Exception ex)
        {
            ErrorLog.DumpMessage(ex, "Исключении в конструкторе UpnpDevice в BrirarelUpnpLib");
        }
    }

}
