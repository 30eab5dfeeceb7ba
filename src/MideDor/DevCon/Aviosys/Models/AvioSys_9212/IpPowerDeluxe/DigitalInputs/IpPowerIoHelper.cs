using Gardalor.IpDevices.IO;
using System.Collections.Generic;

namespace MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs
{

    /// <summary>
    /// Класс для работы с входом устройства. Нужен для подписки на изменения и распределения информации по изменениям.
    /// </summary>
    public class IpPowerIoHelper : global::Basic.Device.Alarm.DigitalInputs.DigitalInputsHelperBase<List<DigitalPort>>
    {
        /// <summary>
        /// The callback passed to the base class receives the digital input signals produced from
        /// the port lists.
        /// </summary>
        public IpPowerIoHelper(System.Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        { }

        /// <summary>
        /// Every received port list is handed to the base class as the current input state.
        /// </summary>
        protected override void _ProcessDigitalInputsData(List<DigitalPort> digitalInputsData)
        {
            base.AddCurrentDigitalInputs(digitalInputsData);
        }
    }
}
