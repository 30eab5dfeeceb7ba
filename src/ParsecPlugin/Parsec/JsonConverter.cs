/*
 * Turns one resolved event JSON string into an EventMessage. It deserializes into
 * EventMessageJsonDescription, copies the index, the numeric code, the code's text and the user's
 * resolved name, then takes the first territory, if there is one, as the event source.
 */
using Newtonsoft.Json;
using ParsecPlugin.Parsec.EventMessageJsonParsing;

namespace ParsecPlugin.Parsec
{
    static class JsonConverter
    {
        public static EventMessage ConvertToEvent(string jsonString)
        {
            // If "Code" or "User" is missing, the property is left null and reading it below
            // throws NullReferenceException. A non-numeric Code.Raw throws FormatException. For
            // the sample, Code Raw "16" becomes EventCode 16 and EventType "ACCESS_GRANTED".
            var concreteType = JsonConvert.DeserializeObject<EventMessageJsonDescription>(jsonString);
            //Формат входящей строки: 
            //{"ID":"545207f5-9e91-4ecd-a221-5796de4ee900","Index":20563,"ParentID":"5c61fc98-d86b-44ee-9a22-ae760f3be8d0","Code":{"Raw":"16","Resolved":"ACCESS_GRANTED"},"Classes":[{"Raw":"46","Resolved":"DOOR"}],"Territories":[{"Raw":"8880b678-e298-46a4-8953-8cff845c2b27","Resolved":"Турникет 2"}],"Date":"8 2016 14:00:01","CardCode":"8814C483","User":{"Raw":"fa5f08e6-8f2b-42a4-97a4-fafaee67f920#3a967ded-8f8e-4023-850a-245e7ab6d323#9028649a-c9c8-4710-807e-17820363e854","Resolved":"Фамилия Имя Отчество"},"Part":{"Raw":"1/2","Resolved":"Полупроход 1/2"}}

            var result = new EventMessage
            {
                Index = concreteType.Index,
                EventCode = concreteType.Code.GetRawAsInteger(),
                EventType = concreteType.Code.Resolved,
                Subject = concreteType.User.Resolved
            };

            // Only the first territory is used. With no territories, EventSourceId and EventSource
            // stay unset.
            if (concreteType.Territories != null && concreteType.Territories.Length > 0)
            {
                var territory = concreteType.Territories[0];

                // The territory's Raw must be a GUID, otherwise parsing throws and the whole
                // conversion fails.
                result.EventSourceId = territory.GetRawAsGuid();
                result.EventSource = territory.Resolved;
            }

            return result;
        }
    }
}
