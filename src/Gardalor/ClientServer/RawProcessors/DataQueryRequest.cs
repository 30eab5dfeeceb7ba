using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Gardalor.ClientServer.Requests;

namespace Gardalor.ClientServer.RawProcessors
{
    /// <summary>
    /// Параметры канала запроса
    /// </summary>
    [Serializable, GardalorSerializable]
    public class DataQueryChannelParams
    {
        /// <summary>
        /// ИДентификатор запроса
        /// </summary>
        [XmlAttribute]
        public Guid QueryId { get; set; }

        /// <summary>
        /// Идентификатор канала
        /// </summary>
        [XmlAttribute]
        public Guid ChannelId { get; set; }

        /// <summary>
        /// запрашивается канал архива или нет
        /// </summary>
        [XmlAttribute]
        public bool IsArchive { get; set; }

        /// <summary>
        /// направление воспроизведения (от начала в конец)
        /// </summary>
        [XmlAttribute]
        public String isforward { get; set; }

        /// <summary>
        /// скорость воспроизведения архива
        /// </summary>
        [XmlAttribute]
        public String speed { get; set; }

        /// <summary>
        /// время, в которое канал архива должен переместиться
        /// </summary>
        [XmlAttribute]
        public String starttime { get; set; }

        /// <summary>
        /// fps передачи по каналу
        /// </summary>
        [XmlAttribute]
        public String fps { get; set; }

        /// <summary>
        /// Разрешение по оси x
        /// </summary>
        [XmlAttribute]
        public String resolutionx { get; set; }

        /// <summary>
        /// Разрешение по оси y
        /// </summary>
        [XmlAttribute]
        public String resolutiony { get; set; }

        /// <summary>
        /// Во весь экран
        /// </summary>
        [XmlAttribute]
        public String fullscreen { get; set; }

        /// <summary>
        /// Получить только один кадр
        /// </summary>
        [XmlAttribute]
        public String oneframeonly { get; set; }

        /// <summary>
        /// Отдавать сырые фреймы
        /// </summary>
        [XmlAttribute]
        public String rawh264 { get; set; }

        /// <summary>
        /// Потоковый или нет
        /// </summary>
        [XmlAttribute]
        public String streamtype { get; set; }

        /// <summary>
        /// Подгружать аудио
        /// </summary>
        [XmlAttribute]
        public String sound { get; set; }

        /// <summary>
        /// Формат аудио
        /// </summary>
        [XmlAttribute]
        public String soundformat { get; set; }        

        /// <summary>
        /// Инфо канал
        /// </summary>
        [XmlAttribute]
        public String isinfochannel { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public DataQueryChannelParams() { }
    }

    /// <summary> Параметры запроса на запрос изображения с канала видеосервера </summary>
    [Serializable, GardalorSerializable]
    public class DataQueryParams
    {
        /// <summary>
        /// каналы запроса
        /// </summary>
        [XmlArray]
        public List<DataQueryChannelParams> QueryCameras
        {
            get { return _queryCameras; }
            set { _queryCameras = value; }
        }

        List<DataQueryChannelParams> _queryCameras = new List<DataQueryChannelParams>();
    }
}
