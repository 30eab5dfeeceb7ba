/*
 * Base for built-in camera analyst events: GetDescription localizes a shared header and appends
 * the text each subclass returns, joined as "header. specific".
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.FrameData;

namespace Basic.Device.Analysts
{
    /// <summary>
    /// Базовый класс для всего встроенного аналитического детектора камеры
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class CameraBuiltInAnalystEvent : RawEvent
    {

        /// <inheritdoc />
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string header = "Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst".ToLocalizedString();
            string specificDescription = GetLocalizedSpecificDescription();

            return new Gardalor.Events.EventTextDescription($"{header}. {specificDescription}");
        }

        /// <summary>
        /// Must return text that is already localized, since it is placed after the header
        /// unchanged.
        /// </summary>
        protected abstract string GetLocalizedSpecificDescription();
    }
}
