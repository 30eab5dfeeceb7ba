/*
 * Keeps the warning text for the notification panel, built from status events. UpdateWarnings
 * records which warning conditions are active as a set of event types. It then rebuilds
 * WarningText from that set in a fixed order: module, neural engine, GPU, low FPS. The module,
 * engine and GPU conditions are only ever added here, while each FpsEvent adds or removes the FPS
 * condition according to its IsLow flag. ClearWarning empties the text but leaves the set as it
 * is.
 */
using HardHatDetection.Client;
using HardHatDetection.Common.Events;
using Localization;
using Strings = Localization.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK.Helpers;
using Gardalor;
using GUISDK.Themes;

namespace HardHatDetection.Client
{
    class WarningViewModel : BaseViewModel
    {
        private readonly HashSet<Type> _lastEventsTypes; // Список типов последних событий
        /// <summary>
        /// Latest FPS with one decimal in the current culture, for example 12.34 becomes 12.3. It
        /// is kept so the low-FPS message can still show it when the current event is of another
        /// type.
        /// </summary>
        private string _fpsValue;

        public string WarningText { get => NotifyPropertyGet(() => WarningText); private set => NotifyPropertySet(() => WarningText, value); }


        public WarningViewModel()
        {
            _lastEventsTypes = new HashSet<Type>();
        }

        public void ClearWarning()
        {
            WarningText = string.Empty;
        }

        /// <summary>
        /// Добавляет сообщения об ошибках оборудования
        /// </summary>
        public void UpdateWarnings(StatusEvent statusEvent)
        {
            var eventType = statusEvent.GetType();

            // HH добавляем или удаляем из списка словарей необходимости вывода предупреждений
            if (statusEvent is ModuleNotInstalledEvent && !_lastEventsTypes.Contains(eventType))
                _lastEventsTypes.Add(eventType);

            if (statusEvent is NnEngineNotInitializedEvent && !_lastEventsTypes.Contains(eventType))
                _lastEventsTypes.Add(eventType);

            if (statusEvent is GpuNotWorkingEvent && !_lastEventsTypes.Contains(eventType))
                _lastEventsTypes.Add(eventType);

            // Each FpsEvent refreshes the value, and the FPS warning lasts only while the latest
            // FpsEvent reports low FPS.
            if (statusEvent is FpsEvent fpsEvent)
            {
                _fpsValue = $"{fpsEvent.Fps:F1}";
                if (fpsEvent.IsLow)
                    _lastEventsTypes.Add(eventType);
                else
                    _lastEventsTypes.Remove(eventType);
            }

            // Выводим текст ошибок

            var warningText = string.Empty;

            if (_lastEventsTypes.Contains(typeof(ModuleNotInstalledEvent)))
            {
                warningText += Strings.Plugins.NeuroLibFull + Environment.NewLine;
            }

            // A newline is added after this entry, so a GPU or FPS message that follows starts on
            // its own line.
            if (_lastEventsTypes.Contains(typeof(NnEngineNotInitializedEvent)))
                warningText += Strings.Plugins.HardHatDetection.DetectorTitle + Environment.NewLine + Strings.Plugins.NeuralNetworkError + Environment.NewLine;

            if (_lastEventsTypes.Contains(typeof(GpuNotWorkingEvent)))
                warningText += Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader + Environment.NewLine;

            if (_lastEventsTypes.Contains(typeof(FpsEvent)))
                warningText += string.Format(Strings.Tracker.Visualisator.AlarmLowFpsMsg1, _fpsValue) + Environment.NewLine;

            // The whole text is replaced on each call, and setting the property raises the change
            // notification that the bound panel uses.
            WarningText = warningText;
        }
    }
}
