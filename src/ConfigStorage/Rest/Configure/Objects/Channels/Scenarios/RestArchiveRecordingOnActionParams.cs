/*
 * Scenario action that starts archive recording: ToAction builds an EnableRecAction with the
 * Analitic record initiator and copies RecordingDurationMs unchanged into its TimeInterval.
 */
using System;
using Gardalor.Action_;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestArchiveRecordingOnActionParams : RestActionParams
    {
        public int RecordingDurationMs;

        public override RestScenarioActionType GetScenarioActionType()
        {
            return RestScenarioActionType.ArchiveRecordingOn;
        }

        public override IAction ToAction()
        {
            return new EnableRecAction(Gardalor.RecordInitiatorTypes.Analitic)
            {
                TimeInterval = RecordingDurationMs
            };
        }
    }
}
