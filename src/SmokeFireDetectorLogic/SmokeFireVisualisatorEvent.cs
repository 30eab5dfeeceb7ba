using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    /// <summary>
    /// Событие генерируется плагином VisualisatorForm, отвечающим за визуализацию распознаваний детектора на окне камеры
    /// </summary>
    [EventNotUseInScenarios]
    [Serializable]
    [Guid("A978E433-F749-4A67-8919-7655E93034C1")]
    public class SmokeVisualisatorEvent : SmokeFireBaseEvent
    {
        /// <summary>
        /// Construction is left entirely to SmokeFireBaseEvent; this type only adds its own Guid,
        /// so the host can tell smoke overlay events from fire ones.
        /// </summary>
        public SmokeVisualisatorEvent(Rect smokeZoneFrame, DetectorState state)
            :base(smokeZoneFrame, state)
        {
        }
    }

    /// <summary>
    /// Событие генерируется плагином VisualisatorForm, отвечающим за визуализацию распознаваний детектора на окне камеры
    /// </summary>
    [EventNotUseInScenarios]
    [Serializable]
    [Guid("C558AA60-55AD-4012-8EFD-60FF9191C96B")]
    public class FireVisualisatorEvent : SmokeFireBaseEvent
    {
        /// <summary>
        /// Despite the parameter name smokeZoneFrame, this rect is the fire detection frame; the
        /// distinct Guid is what separates it from the smoke overlay event.
        /// </summary>
        public FireVisualisatorEvent(Rect smokeZoneFrame, DetectorState state)
            : base(smokeZoneFrame, state)
        {
        }
    }
}
