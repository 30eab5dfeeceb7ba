using System;

namespace TelreVan.ProWatchDataObjects
{
    /// <summary>
    /// Event record as received from the access-control system. Alarms and ordinary events share
    /// this type and are passed on through separate events. The channel filter reads only
    /// LogicalDevice.LogDevID.
    /// </summary>
    internal class PwEvent
    {
        #region Public Properties

        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public string EventID { get; set; }

        /// <summary>
        /// Дата и время в регионе логического устройства, сгенерировавшего данное событие.
        /// </summary>
        public DateTime EventDate { get; set; }

        /// <summary>
        /// Дата и время события (в UTC).
        /// </summary>
        public DateTime SystemDate { get; set; }

        /// <summary>
        /// Текстовое описание события.
        /// </summary>
        public string EventDesc { get; set; }

        /// <summary>
        /// Идентификатор класса события типа.
        /// </summary>
        public string EventTypeID { get; set; }

        /// <summary>
        /// Описание события типа.
        /// </summary>
        public string EventTypeDesc { get; set; }

        /// <summary>
        /// Код события.
        /// </summary>
        public int EventCode { get; set; }

        /// <summary>
        /// Уровень тревоги, 0 - не тревожное событие.
        /// </summary>
        public int ThreatLevel { get; set; }

        /// <summary>
        /// Увеличивается при обработке клиентом события по оборудованию.
        /// </summary>
        public int Rollover { get; set; }

        /// <summary>
        /// true - тревожное событие.
        /// </summary>
        public bool IsAlarm { get; set; }

        /// <summary>
        /// Passed through as received and never read here.
        /// </summary>
        public bool IsReturn { get; set; }

        /// <summary>
        /// Логическое устройство, на котором произошло данное событие.
        /// </summary>
        public PwLogDev LogicalDevice { get; set; }

        /// <summary>
        /// Идентификатор оборудования, в котором возникло событие.
        /// </summary>
        public string HardwareID { get; set; }

        /// <summary>
        /// Тип оборудования, в котором возникло событие.
        /// </summary>
        public PwCategory HardwareType { get; set; }

        /// <summary>
        /// Идентификатор держателя карты, привязанной событию.
        /// </summary>
        public PwBadge Badge { get; set; }

        /// <summary>
        /// Карта, привязанная событию.
        /// </summary>
        public PwCard Card { get; set; }

        /// <summary>
        /// Пользователь системы Pro-Watch SE, связанный с событием.
        /// </summary>
        public object User { get; set; }

        /// <summary>
        /// Рабочая станция Pro-Watch SE, связанная с событием.
        /// </summary>
        public object Workstation { get; set; }

        /// <summary>
        /// Дополнительная информация о событии.
        /// </summary>
        public string Message { get; set; }

        #endregion
    }
}
