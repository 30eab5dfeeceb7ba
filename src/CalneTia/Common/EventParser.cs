/*
 * Turns a JSON string into an event message by walking the root object's properties in order and
 * deserializing the first one whose value is an object and whose key is in the type map; it
 * returns false when none qualifies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CalneTia.Common
{
    internal class EventParser
    {
        public static bool TryParseEvent(string json, out EventMsg eventMsg)
        {
            eventMsg = null;
            // Malformed JSON or a non-object root makes this method return false.
            JObject jsonObject;
            try
            {
                jsonObject = JObject.Parse(json);
            }
            catch (JsonReaderException)
            {
                return false;
            }

            foreach (var pair in jsonObject)
            {
                string key = pair.Key;
                JToken value = pair.Value;

                // value가 실제 JSON 객체가 아니면 무시
                if (!(value is JObject))
                    continue;

                if (!TypeMap.TryGetValue(key, out Type type))
                    continue;

                // Only the first qualifying property is used, so in
                // {"LogoutOrSessiontimeout":{...},"Event":{...}} the logout message wins.
                eventMsg = (EventMsg)value.ToObject(type);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keys use the default case-sensitive comparer, so a property named "event" is skipped.
        /// </summary>
        private static readonly Dictionary<string, Type> TypeMap = new Dictionary<string, Type>
        {
            { "Event", typeof(AccessEvent) },
            { "LogoutOrSessiontimeout", typeof(LogoutOrSessiontimeout) },
        };
    }
}
