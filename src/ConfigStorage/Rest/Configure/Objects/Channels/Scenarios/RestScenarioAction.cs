/*
 * One scenario action in REST form: its type, written by enum name, and its parameters as a raw
 * JSON string that this class leaves unparsed.
 */
using System;
using Gardalor;
using Newtonsoft.Json.Converters;

namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    [Serializable]
    [GardalorSerializable]
    internal class RestScenarioAction
    {
        #region Constructors

        public RestScenarioAction()
        {

        }

        #endregion

        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public RestScenarioActionType ActionType;
        public string ActionBodyJson;
    }
}
