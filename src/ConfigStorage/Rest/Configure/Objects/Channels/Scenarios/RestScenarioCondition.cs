/*
 * A scenario condition in REST form: a field name, a comparison written by enum name, and a value
 * typed as object so that any JSON value can be held. The comparison keeps its Equal default when
 * the JSON omits it.
 */
using System;
using Gardalor;
using Gardalor.Scenario;
using Newtonsoft.Json.Converters;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    public class RestScenarioCondition
    {
        #region Constructors

        public RestScenarioCondition()
        {

        }

        #endregion

        public string ConditionFieldName;

        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public ScenarioConditionComparison Comparison = ScenarioConditionComparison.Equal;

        public object Value;
    }
}
