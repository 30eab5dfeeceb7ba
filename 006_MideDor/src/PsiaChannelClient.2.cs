using System;
using System.Net;
using System.Web;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Basic;
using Gardalor.IpDevices;
using System.Xml.Serialization;
using Gardalor.Config;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

#region info
/// <summary>
/// Класс, содержащий информацию о канале PSIA.
/// </summary>
public class PsiaChannel
{
    #region ctors

    public PsiaChannel() { }
    public PsiaChannel(int rtspPort, string channelStreamId)
    {
        this.rtspPort_ = rtspPort;
        this.channelStreamId_ = channelStreamId;
    }

    #endregion ctors

    #region props

    /// <summary>
    /// RTSP-порт канала.
    /// </summary>
    private int rtspPort_;

    /// <summary>
    /// RTSP-порт канала.
    /// </summary>
    public int Port
    {
        get
        {
            return this.rtspPort_;
        }

        set
        {
            this.rtspPort_ = value;
        }
    }

    /// <summary>
    /// Идентификатор канала на устройстве.
    /// </summary>
    private string channelStreamId_;

    /// <summary>
    /// Идентификатор канала на устройстве.
    /// </summary>
    public string Id
    {
        get
        {
            return this.channelStreamId_;
        }

        set
        {
            this.channelStreamId_ = value;
        }
    }

    /// <summary>
    /// Тип транспортного уровня канала.
    /// </summary>
    private string channelRtpTransportType_;

    /// <summary>
    /// Тип транспортного уровня канала.
    /// </summary>
    public string TransportType
    {
        get
        {
            return this.channelRtpTransportType_;
        }

        set
        {
            this.channelRtpTransportType_ = value;
        }
    }

    /// <summary>
    /// RTSP-путь к каналу устройства.
    /// </summary>
    private string channelRtspPath_;

    /// <summary>
    /// RTSP-путь к каналу устройства.
    /// </summary>
    public string Path
    {
        get
        {
            return this.channelRtspPath_;
        }

        set
        {
            this.channelRtspPath_ = value;
        }
    }

    #endregion props
}

#endregion info


//////////////////////////////////////////////////
/// <summary>
/// Поставщик потока видео с устройства. 
/// </summary>
public  class PsiaChannelClient
{
    #region const

    /// <summary>
    /// Часть пути , содержащая список каналов
    /// </summary> 
    private const string CHANNELS_URI_PATH = "/PSIA/Streaming/channels";

    /// <summary>
    /// Часть пути , содержащая информацю о возможностях канала
    /// </summary>
    private const string CHANNEL_CAPABILITIES_URI_PATH = "/capabilities";

    /// <summary>
    /// Тип транспортного уровня, соответствующий RTP/TCP. Используется для установления 
    /// соединения по INTERLEAVED.
    /// </summary>
    private const string REQUIRED_TRANSPORT = "RTP/TCP";

    /// <summary>
    /// Путь к атрибуту канала, содержащему информацию о транспортном уровне канала.
    /// </summary>
    private const string CHANNEL_RTP_TRANSPORT_TYPE_XPATH = "./psia:Transport/psia:Unicast/psia:rtpTransportType"; 
    #endregion const

    #region ctor

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="conParams">Параметры подключения к устройству.</param>
    public PsiaChannelClient(
        ConnectionParameters conParams,
        StreamTypes selectedStreamType)
    {
        this.deviceHost_ = conParams.Address;
        this.deviceCredential_ = new System.Net.NetworkCredential(
            conParams.Login,
            conParams.Password);
        this.psiaChannels_ = new List<PsiaChannel>();
        this.selectedStreamType_ = selectedStreamType;
    }

    #endregion ctor

    #region props

    /// <summary>
    /// Информация о каналах, доступных на устройстве.
    /// </summary>
    private readonly List<PsiaChannel> psiaChannels_;

    /// <summary>
    /// Хост (ip-aдрес) камеры.
    /// </summary> 
    private readonly string deviceHost_;

    /// <summary>
    /// Учетные данные камеры.
    /// </summary>
    private readonly System.Net.NetworkCredential deviceCredential_;

    /// <summary>
    /// Номер выбранного потока, создаваемого устройством.
    /// </summary>
    private readonly StreamTypes selectedStreamType_;

    /// <summary>
    /// Канал, содержащий информацию о текущем используемом потоке видео.
    /// </summary>
    private PsiaChannel psiaChannel_;

    /// <summary>
    /// RTSP-порт канала устройства.
    /// </summary>
    public int RtspPort
    {
        get
        {
            if (this.psiaChannel_ == null)
            {
                ErrorLogger.LogError("{263ECAC3-D199-4D04-87CF-47A87828E973}");
                return 554;
            }
            return this.psiaChannel_.Port;
        }
    }

    /// <summary>
    /// RTSP-путь к каналу устройства.
    /// </summary>
    public string MediaPath
    {
        get
        {
            if (this.psiaChannel_ == null)
            {
                ErrorLogger.LogError("{1853AF9B-2FCF-42AC-B3A4-4C5545CD3D94}");
                return null;
            }
            return this.psiaChannel_.Path;
        }
    } 
    #endregion prop

    #region func

    //////////////////////////////////////////////////
    /// <summary>
    /// Получает информацию о каналах камеры и формирует список каналов доступных устройтву. 
    /// </summary>
    public void LoadChannels()
    {
        this.psiaChannels_.Clear();

        // Выполняем GET_запрос с целью получения XML-файла с информацией о каналах камеры.
        var channelsRestUrl = string.Format("http://{0}{1}", deviceHost_, CHANNELS_URI_PATH);
        var channelsXmlContainer = this.GetXmlDocument(channelsRestUrl);

        if (channelsXmlContainer == null)
            throw new Basic.Device.CameraService.SubStreamException("Не удалось получить список PSIA-каналов устройства");

        // Пространство имен, включенных в XML документ 
        var namespaceManager = new XmlNamespaceManager(channelsXmlContainer.NameTable);
        namespaceManager.AddNamespace("psia", channelsXmlContainer.DocumentElement.NamespaceURI);

        // Цикл для обработки информации о каналах. В данном случае распределяем атрибуты полученного XML-файла
        // по полям объектов класса PsiaChannel и добавляем объекты класса PsiaChannel в список.
        foreach (XmlElement element in channelsXmlContainer.DocumentElement)
        {
            // Получаем идентификатор канала.
            var channelStreamIdAttribute = element.SelectSingleNode("./psia:id", namespaceManager);

            // Получаем RTSP-порт канала.
            var channelRtspPortAttribute = element.SelectSingleNode("./psia:Transport/psia:rtspPortNo", namespaceManager);
            var channelRtspPort = int.Parse(channelRtspPortAttribute.InnerText);

            // Создаем новый элемент списка (объект класса PsiaChannel) с указанным RTSP-портом и 
            // идентификатором канала устройства.
            var channelInfo = new PsiaChannel(channelRtspPort, channelStreamIdAttribute.InnerText);

            // Получаем и формируем RTSP-путь к каналу, используя идентификатор канала.
            channelInfo.Path = CHANNELS_URI_PATH + "/" + channelInfo.Id;

            // Получаем тип транспортного уровня канала.
            var channelTransportType = element.SelectSingleNode(CHANNEL_RTP_TRANSPORT_TYPE_XPATH, namespaceManager);
            channelInfo.TransportType = channelTransportType != null ? channelTransportType.InnerText : string.Empty;

            // добавляем новый элемент списка в список.
            this.psiaChannels_.Add(channelInfo);
        }

        //  Если список каналов пуст, то это говорит о недоступности необходимой информации в XML-файле.
        if (this.psiaChannels_.Count == 0)
        {
            throw new Basic.Device.CameraService.SubStreamException("На устройстве отсутствуют PSIA-каналы {24168108-077B-4C11-8770-C10DC8626905}");
        }            

        //  Исходя из селектора типа потока, выбираем из списка каналов канал для данного типа потока.
        if (this.selectedStreamType_ == StreamTypes.GeneralStream)
        {
            this.psiaChannel_ = this.psiaChannels_[0];
        }
        else if (selectedStreamType_ == StreamTypes.AlternateStream)
        {
            if (this.psiaChannels_.Count < 2)
            {
                throw new Basic.Device.CameraService.SubStreamException("Отсутствует PSIA-канал для альтернативного потока{6C472507-C447-4EE9-9746-606847EF13DF}}");
            }
            this.psiaChannel_ = this.psiaChannels_[1];
        }

        // Если нам не удается произвести конфигурацию транспортного уровня, то выходим с исключением.
        if (!this.ConfigureTransport(this.psiaChannel_))
        {
            throw new Basic.Device.CameraService.SubStreamException("Не удалось сконфигурировать RTP-транспорт PSIA-канала {462BD388-A997-44FD-B1A6-879028B16E2C}");
        }
    } // LoadChannels


    //////////////////////////////////////////////////
    /// <summary>
    /// Очищает список каналов при дисконнекте.
    /// </summary>
    public void ResetChannels()
    {
        this.psiaChannel_ = null;
        this.psiaChannels_.Clear();
    } // ResetChannels


    //////////////////////////////////////////////////
    /// <summary>
    /// Отправка PUT_запроса по указанному URI. Используется для отправки частично заполненного XML-файла.
    /// </summary>
    /// <param name="sourceUri">URI, по которому отправляется запрос.</param>
    /// <param name="channelXmlContainer">XML-Документ, содержащий указанные значения данных 
    /// (например, "RTP/TCP").</param>
    private XmlDocument SendPutRequest(string sourceUri, XmlDocument channelXmlContainer)
    { 
        try
        {
            ErrorLogger.Log("Отправка PUT-запроса: XML с параметрами камеры");                        

            // отправляем PUT-запрос на устройство используя GetResponseAsStringWithCredential
           var putRequestResult = HttpCameraClient.GetResponseAsStringWithCredential(
                this.deviceCredential_, 
                sourceUri, 
                channelXmlContainer.OuterXml, 
                Encoding.UTF8,
                "application/xml");

            
               ErrorLogger.Log("Результат PUT-запроса: " + string.Join(Environment.NewLine, putRequestResult));

               var putRequestResultXml = new XmlDocument();
               putRequestResultXml.XmlResolver = null;
               putRequestResultXml.LoadXml(putRequestResult[0]);

            return putRequestResultXml;
        }
        catch(Exception ex)
        {
            ErrorLogger.Log("Ошибка при отправке PUT-запроса: " + ex.Message);
        } 

        return null;
    } // SendPutRequest


    //////////////////////////////////////////////////
    /// <summary>
    /// Конфигурация транспортного уровня канала. В случае если транспорт необходимо сконфигурировать, выполняется
    /// PUT-запрос с целью отправки частично заполненного XML-документа об информации о данном канале с внесенными
    /// изменениями в атрибуте транспортного уровня. 
    /// </summary>
    /// <param name="channel">Канал с заполненной информацией.</param>
    /// <returns>Истина - если транспортный уровень удалось сконфигурировать, иначе - Ложь.</returns>
    private bool ConfigureTransport(PsiaChannel channel)
    {
        // Если тип транспортного уровня уже является REQUIRED_TRANSPORT, 
        // то не производим конфигурацию транспортного уровня.
        if (channel.TransportType.Equals(REQUIRED_TRANSPORT))
        {
            return true;
        }

        // Проверяем, поддерживается ли необходимый транспортный уровень REQUIRED_TRANSPORT(т.е. RTP/TCP).
        // Если соответствующий транспорт обнаружен, выполняем PUT-запрос с целью изменения атрибута транспортного уровня
        // на REQUIRED_TRANSPORT и отправки XML-документа в котором были изменены значения атрибутов прибора.
        
        var channelCapabilitiesUri = string.Format("http://{0}{1}{2}", deviceHost_, channel.Path, 
            CHANNEL_CAPABILITIES_URI_PATH);
        var channelXmlContainer = this.GetXmlDocument(channelCapabilitiesUri);
        if (channelXmlContainer == null)
            return false;

        var namespaceManager = new XmlNamespaceManager(channelXmlContainer.NameTable);
        namespaceManager.AddNamespace("psia", channelXmlContainer.DocumentElement.NamespaceURI);

        // Определяем, поддерживает ли на устройстве RTP/TCP и не требуется ли конфигурации транспорта.
        var channelUnicastAttribute = channelXmlContainer.DocumentElement.SelectSingleNode(
            CHANNEL_RTP_TRANSPORT_TYPE_XPATH,
            namespaceManager);
        if (channelUnicastAttribute == null)
            return false;
        var channelConfigAttributes = channelUnicastAttribute.Attributes;

        // Если список атрибутов - пуст, то возвращаем ложь.
        if(channelConfigAttributes.Count == 0)
            return false;

        // Определяем, есть ли среди атрибутов атрибут, значение которого содержит REQUIRED_TRANSPORT(т.е. RTP/TCP).
        bool isPresent = channelConfigAttributes
            .Cast<System.Xml.XmlAttribute>()
            .Any(attr => attr.Value.Contains(REQUIRED_TRANSPORT));

        // Если подходящих атрибутов нет в списке атрибутов - возвращаем ложь.
        if (!isPresent)
            return false;

        // Выполняем GET-запрос по URI для получения XML-файла, содержащего информацию о канале.
        var channelUri = string.Format("http://{0}{1}", deviceHost_, channel.Path);
        var channelXmlValueContainer = this.GetXmlDocument(channelUri);
        if (channelXmlValueContainer == null)
            return false;

        // Заменяем значение атрибута, содержащего информацию о типе транспортного уровня канала, на REQUIRED_TRANSPORT
        // (т.е. RTP/TCP) вместо используемого.
        channelUnicastAttribute = channelXmlValueContainer.DocumentElement.SelectSingleNode(
            CHANNEL_RTP_TRANSPORT_TYPE_XPATH,
            namespaceManager);
        channelUnicastAttribute.InnerText = REQUIRED_TRANSPORT;
        
        // Посылаем PUT-запрос с целью отправки XML-фафйла на устройство с новыми данными.
        var putXmlResult = this.SendPutRequest(
            string.Format("http://{0}{1}", deviceHost_, channel.Path),
            channelXmlValueContainer);
        if (putXmlResult == null)
            return false;

        // получаем ответ.
        var statusStringAttribute = putXmlResult.DocumentElement.SelectSingleNode("./psia:statusString", namespaceManager);

        // Если получен ответ OK, то метод возвращает истину, в обратном случае - ложь.
        return (statusStringAttribute != null && statusStringAttribute.InnerText == "OK") ? true : false;
    } // ConfigureTransport


    //////////////////////////////////////////////////
    /// <summary>
    /// Обработка ответа с конечной точки. 
    /// </summary>
    /// <param name="url">Строка, указывающая на адрес запроса к камере.</param>
    /// <returns>Содержимое сообщения.</returns>
    private XmlDocument GetXmlDocument(string url)
    {
        try
        {
            var resolver = new XmlUrlResolver { Credentials = this.deviceCredential_ };
            var settings = new XmlReaderSettings { XmlResolver = resolver };
            
            XmlDocument xmlDocument;

            // Передаем настройки учетной записи в XmlReader.
            using (XmlReader xmlData = XmlReader.Create(url, settings))
            {
                ErrorLogger.Log("Получение XML с информацией о каналах PSIA устройства. GET-запрос: " + url);

                xmlData.MoveToContent();

                xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlData);
                xmlData.Close();
            }

            return xmlDocument;

        }
        catch (Exception ex)
        {
            ErrorLogger.Log("Ошибка при получение XML с информацией о каналах PSIA устройства: " + ex.Message);
        }

        return null; 
    } // GetXmlDocument
    #endregion func
} //  public class PsiaChannelClient
