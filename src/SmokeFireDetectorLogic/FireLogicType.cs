using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace SmokeFireDetectorLogic
{
    /// <summary>
    /// This enum is saved in settings by value, so the member order must stay the same.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [UsedImplicitly]
    public enum FireLogicType
    {
        /// <summary> Запускать библиотеку детектирования на нейросети. </summary>
        [Description("Plugins.SmokeFireDetector.DetectByNN")]
        FireLogicKonst,
        /// <summary> Запускать библиотеку детектирования на компьютерном зрении. </summary>
        [Description("Plugins.SmokeFireDetector.DetectByCV")]
        FireLogicYastr
    }
}
