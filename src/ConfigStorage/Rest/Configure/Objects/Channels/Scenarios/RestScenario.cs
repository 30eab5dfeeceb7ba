/*
 * REST form of a scenario: the event type that triggers it, serialized by enum name, and the list
 * of actions to run, which this class does not check for null or emptiness.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Newtonsoft.Json.Converters;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestScenario
    {
        #region Constructors

        public RestScenario()
        {

        }

        #endregion

        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public RestScenarioEventType EventType;
        public List<RestScenarioAction> Actions;
    }
}
