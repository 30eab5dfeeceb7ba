/*
 * Scenario action that sets a camera output: ToAction copies OutputNumber into PortID and
 * OutputValue into Value without change, so OutputNumber 2 and OutputValue 1 give PortID 2 and
 * Value 1.
 */
using System;
using Gardalor.Action_;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestExecutingCameraOutputActionParams : RestActionParams
    {
        public int OutputNumber;
        public int OutputValue;

        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.ExecutingCameraOutput;
        }

        public override IAction ToAction()
        {
            return new SetCameraOutputAction
            {
                PortID = OutputNumber,
                Value = OutputValue
            };
        }
    }
}
