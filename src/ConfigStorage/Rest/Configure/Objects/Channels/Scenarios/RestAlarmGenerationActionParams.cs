/*
 * Alarm-generation scenario action with no extra fields; ToAction returns a new
 * GenerateAlarmAction and uses none of the inherited fields.
 */
using System;
using Gardalor.Action_;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestAlarmGenerationActionParams : RestActionParams
    {
        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.AlarmGeneration;
        }

        public override IAction ToAction()
        {
            return new GenerateAlarmAction();
        }
    }
}
