using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Bosch.Alarm.DigitalInputs
{
    /// <summary>
    /// The Bosch camera's inputs stream: the built Bosch_DigitalInputsDataProviderLowLevel counts the inputs at the
    /// stream's start and reads their states over RCP each pass; Bosch_DigitalInputsHelper hands them on.
    /// </summary>
    internal class Bosch_DigitalInputSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private readonly Bosch_DigitalInputsDataProviderLowLevel _inputsProvider;

        public Bosch_DigitalInputSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new Bosch_DigitalInputsHelper(OnInputSignalLevelChanged);
            _inputsProvider = new Bosch_DigitalInputsDataProviderLowLevel(AlarmType.DigitalInput, conParams, CgiCommandExecutor);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            _inputsProvider.InitAlarmStatesRetrieving();
            return base.OpenStream(cancellationToken);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            return _inputsProvider.GetOutputsStates();
        }
    }
}
