using System;

namespace PlateRecognition.Common.CountryParsing
{
    /// <summary>
    /// Информация о стране.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class Country
    {
        /// <summary>
        /// Id and Name are fixed at construction; the remaining members are freely settable.
        /// </summary>
        private readonly string _id;
        private readonly string _name;

        /// <summary>
        /// Идентификатор страны.<br/>
        /// Кодовое обозначение страны, например:<br/>
        /// Венгрия - hu, Казахстан - kz
        /// </summary>
        public string Id => _id;

        /// <summary>
        /// Название страны на русском языке.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Public field, not a property, unlike the neighbouring members.
        /// </summary>
        public int CountryHeadNumber;
        /// <summary>
        /// Название региона.
        /// </summary>
        public string CountryHeadName { get; set; }

        /// <summary>
        /// Название страны.
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// Номер страны.
        /// </summary>
        public int CountryNumber { get; set; }

        /// <summary>
        /// Полный путь к шаблону.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// Создание экземпляра.
        /// </summary>
        /// <param name="id">Идентификатор страны.</param>
        /// <param name="name">Название страны.</param>
        public Country(string id, string name)
        {
            _id = id;
            _name = name;
        }
    }
}
