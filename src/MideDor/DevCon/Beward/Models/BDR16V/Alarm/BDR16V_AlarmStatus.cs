namespace MideDor.DevCon.Beward.Models.BDR16V.Alarm
{
    using Newtonsoft.Json;

    /// <summary>
    /// Класс для парсинга данных по тревожным событиям, полученные с регистратора.
    /// </summary>
    internal class BDR16V_AlarmStatus
    {
        /// <summary>
        /// Код ответа, если ошибка - Error, ноль - Non-Error.
        /// </summary>
        [JsonProperty("Code")]
        public string Code { get; set; }

        /// <summary>
        /// Текст сообщения об ошибке.
        /// </summary>
        [JsonProperty("Msg")]
        public string Msg { get; set; }

        /// <summary>
        /// Срабатывание детектора движения - 1, отсутствие движения - 0.
        /// </summary>
        [JsonProperty("Motion")]
        public int Motion { get; set; }

        /// <summary>
        /// Статус элементов тревожного события - 0 - неактивен, 1 - сработка.
        /// В hex формате - bit 0: digital alarm status - 1(тревога), 0(норма), bit 1: motion alarm - 1(тревога), 0(норма).
        /// </summary>
        [JsonProperty("Alarm")]
        public string Alarm { get; set; }
    }
}
