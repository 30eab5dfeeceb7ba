using System;
using Gardalor;

namespace ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport
{
	/// <summary>
	/// Класс результата экспорта птуть иден событий PlateRecognised в типе AutoVPRS
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class AutoVPRSExportResult
	{
		private DateTime _timeUtc;
        private string _plateText;
        private string _lastName;
        private string _firstName;
        private string _patronymic;
        private string _groups;
        private string _plateTextFormat;
        private double _reliability;
        private double _speed;
        private string _carbrand;
        private string _carcolor;
        private string _direction;

       	/// <summary>
		/// Время срабатывания события
        /// </summary>
        public DateTime TimeUtc { get { return _timeUtc; } set {_timeUtc = value;} }
        /// <summary>
		/// Текст
        /// </summary>
        public string PlateText { get { return _plateText; } set {_plateText = value;} }
		/// <summary>
		/// Фамилия
        /// </summary>
        public string LastName { get { return _lastName; } set {_lastName = value;} }
        /// <summary>
		/// Имя
        /// </summary>
        public string FirstName { get { return _firstName; } set {_firstName = value;} }
		/// <summary>
		/// Очество
        /// </summary>
        public string Patronymic { get { return _patronymic; } set {_patronymic = value;} }
		/// <summary>
		/// Список групп в которые входит объект
        /// </summary>
        public string Groups { get { return _groups; } set {_groups = value;} }
        /// <summary>
		/// Кастомизированная строка текста регистрационного знака
        /// </summary>
        public string PlateTextFormat { get { return _plateTextFormat; } set {_plateTextFormat = value;} }
        /// <summary>
		/// Распознавания в процентах от 0 до 100
        /// </summary>
        public double Reliability { get { return _reliability; } set {_reliability = value;} }
        /// <summary>
		/// Скорость в км/ч
        /// </summary>
        public double Speed { get { return _speed; } set {_speed = value;} }
        /// <summary>
		/// Марка автомобиля
        /// </summary>
        public string Carbrand { get { return _carbrand; } set {_carbrand = value;} }
        /// <summary>
		/// Цвет автомобиля
        /// </summary>
        public string Carcolor { get { return _carcolor; } set {_carcolor = value;} }
        /// <summary>
		/// Направление движения автомобиля
        /// </summary>
        public string Direction { get { return _direction; } set {_direction = value;} }
	}
}
