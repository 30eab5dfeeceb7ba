/*
 * Scenario action that stops archive recording; ToAction builds a DisableRecAction with the
 * Analitic record initiator and uses none of the inherited fields.
 */
using System;
using Gardalor.Action_;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestArchiveRecordingOffActionParams : RestActionParams
    {
        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.ArchiveRecordingOff;
        }

        public override IAction ToAction()
        {
            return new DisableRecAction(Gardalor.RecordInitiatorTypes.Analitic);
        }
    }
}
