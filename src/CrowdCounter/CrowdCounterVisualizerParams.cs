using System;
using System.Runtime.Serialization;
using Gardalor.GUI;

namespace CrowdCounter
{
    /// <summary>
    /// Настройки визуализации плагина CrowdCounter
    /// </summary>
    [Serializable]
    internal class CrowdCounterVisualizerParams
    {
        [Obsolete]
        [OptionalField]
        public ParameterWithChangeHandler<bool> ShowZones;
        /// <summary>
        /// Значение признака отображения областей детекта
        /// </summary>
        [OptionalField]
        private bool _isShowZones;
        /// <summary>
        /// Признак рисования областей детекта
        /// </summary>
        public bool IsShowZones
        {
            get { return _isShowZones; }
            set { _isShowZones = value; }
        }

        /// <summary>
        /// Статическое создание параметров визуализации.
        /// </summary>
        public static CrowdCounterVisualizerParams Create()
        {
            return new CrowdCounterVisualizerParams();
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        private CrowdCounterVisualizerParams(){}

        /// <summary>
        /// Добавляем обработку и инициализацию полей, которые были добавлены в новой версии плагина, беря значения из старых полей
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Older saved data kept the flag in ShowZones. Its value is moved into _isShowZones
            // and the old field is cleared so it is not written again.
            if (ShowZones != null)
            {
                _isShowZones = ShowZones.GetValue();
                ShowZones = null;
            }
        }
    }
}
