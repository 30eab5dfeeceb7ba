/*
 * Base for scenario action parameters: a repeat interval in milliseconds and conditions, plus the
 * action type and IAction that each subclass supplies.
 */
using System;
using System.Collections.Generic;
using Gardalor.Action_;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal abstract class RestActionParams
    {
        public int RepeatIntervalMs;
        public List<RestScenarioCondition> Conditions;

        public abstract RestScenarioActionType GetScenarioActionType();

        public abstract IAction ToAction();
    }
}
