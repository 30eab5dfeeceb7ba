using System;
using System.Collections.Generic;

namespace TelreVan.ProWatchDataObjects
{
    /// <summary>
    /// Card record as received from the access-control system. The nullable members may be absent
    /// in a received record. PrintCount is not nullable, so it reads 0 when no value is given.
    /// BadgeID links the card to its holder's PwBadge.BadgeID. RowVersion is kept as an opaque
    /// string and is never interpreted here. Many members are typed as object because their
    /// structure is not modelled here.
    /// </summary>
    internal class PwCard
    {
        #region Public Properties

        /// <summary>
        /// Уникальный идентификатор держателя карты.
        /// </summary>
        public string BadgeID { get; set; }

        /// <summary>
        /// Уникальный идентификатор карты.
        /// </summary>
        public string CardNumber { get; set; }

        /// <summary>
        /// Статус карты.
        /// </summary>
        public PwCardStatus? CardStatus { get; set; }

        /// <summary>
        /// ПИН-код карты.
        /// </summary>
        public string PINCode { get; set; }

        /// <summary>
        /// Дата выдачи карты.
        /// </summary>
        public DateTime IssueDate { get; set; }

        /// <summary>
        /// Срок действия карты.
        /// </summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// Компания, к которой привязана карта.
        /// </summary>
        public object Company { get; set; }

        /// <summary>
        /// Тип карты.
        /// </summary>
        public object CardType { get; set; }

        /// <summary>
        /// Трек карты (для карт типа "Обычная карта" с ПИН-кодом).
        /// </summary>
        public bool? TraceCard { get; set; }

        /// <summary>
        /// Исключить из проверки ПИН-кода.
        /// </summary>
        public bool? PINExempt { get; set; }

        /// <summary>
        /// Карта для обходов объектов.
        /// </summary>
        public bool? GuardTour { get; set; }

        /// <summary>
        /// Карта для людей с ограниченными возможностями.
        /// </summary>
        public bool? ADA { get; set; }

        /// <summary>
        /// Карта для важных персон.
        /// </summary>
        public bool? VIP { get; set; }

        /// <summary>
        /// Уровень пользователя.
        /// </summary>
        public short? UserLevel { get; set; }

        /// <summary>
        /// Дни до автоматического отключения (0-9999).
        /// </summary>
        public short? AutoDisableDays { get; set; }

        /// <summary>
        /// ИСпользовать счетчик срабатывания карты.
        /// </summary>
        public bool? UseCount { get; set; }

        /// <summary>
        /// Количество дозволенных обращений.
        /// </summary>
        public short? NumberOfAttempts { get; set; }

        /// <summary>
        /// Дополнительный текст карты (например, о ней, если она потеряна или выдаётся посетитетлям).
        /// </summary>
        public string ParadeText { get; set; }

        /// <summary>
        /// Дополнительные заметки карты (например, о ней, если она потеряна или выдаётся посетитетлям).
        /// </summary>
        public string CardNotes { get; set; }

        /// <summary>
        /// Плановая дата возврата (для встетителей).
        /// </summary>
        public DateTime? ReturnDate { get; set; }

        /// <summary>
        /// Расширенный идентификатор карты (используется в стандартных форматах).
        /// </summary>
        public string CardNumberExt { get; set; }

        /// <summary>
        /// Дата последней печати карты.
        /// </summary>
        public DateTime? LastPrintDate { get; set; }

        /// <summary>
        /// Количество печатей карты.
        /// </summary>
        public short PrintCount { get; set; }

        /// <summary>
        /// Дата последнего изменения карты.
        /// </summary>
        public DateTime? LastChangeDate { get; set; }

        /// <summary>
        /// Заданный пользователем статус карты.
        /// </summary>
        public object CustomCardStatus { get; set; }

        /// <summary>
        /// Последнее предъявление карты, откуда и когда.
        /// </summary>
        public object LastAccess { get; set; }

        /// <summary>
        /// Коды доступа карты.
        /// </summary>
        public List<object> ClearanceCodes { get; set; }

        /// <summary>
        /// Таблица различных пользовательских ограничений (например, по дням недели).
        /// </summary>
        public List<object> LogDevExceptions { get; set; }

        /// <summary>
        /// Версия записи карты в БД.
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// Применить коды доступа компании.
        /// </summary>
        public bool? ApplyCompanyClearanceCodes { get; set; }
        #endregion
    }
}
