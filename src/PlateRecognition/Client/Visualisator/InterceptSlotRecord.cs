using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;

namespace PlateRecognition.Client.Visualisator
{
    /// <summary>
    /// Data behind one slot in the strip.
    /// </summary>
    public class InterceptSlotRecord
    {
        /// <summary>
        /// Автоматически удалить запись из журнала перехвата через 5 секунд после получения записи о слоте.
        /// Для тревоги отключить.
        /// </summary>
        public bool AutoRemove { get; set; }

        /// <summary>
        /// Главный цвет фона плашки.
        /// </summary>
        public List<Color> Colors { get; set; }
        /// <summary>
        /// Номер автомобиля
        /// </summary>
        public string SourcePlateString { get; set; }
        /// <summary>
        /// Происходит по щелчку на слот.
        /// </summary>
        public MouseButtonEventHandler SlotClicked;
        /// <summary>
        /// False by default; only clickable slots get the hand cursor and the click hook.
        /// </summary>
        public bool IsClickable { get; set; }
        public Guid? CarId;
        /// <summary>
        /// Бордер для режима тревоги
        /// </summary>
        public SolidColorBrush BorderBrush { get; set; }

        public InterceptSlotRecord()
        {
            this.IsClickable = false;
            // Every record is removed after five seconds unless this is turned off, as for alarms.
            this.AutoRemove = true; ;
        }
    }
}
