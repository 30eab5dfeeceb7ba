/*
 * Lists the request ids of the streams to stop. JSON that uses the older single "requestIdToStop"
 * key is still accepted. Its write-only private setter creates the list if needed and appends that
 * id to RequestIdsToStop.
 */
using System;
using System.Collections.Generic;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class StopMediaStreamParams
    {
        [Obsolete("Use requestIdsToStop instead")]
        [Newtonsoft.Json.JsonProperty("requestIdToStop")]
        private Guid RequestIdToStop
        {
            set
            {
                if (RequestIdsToStop == null)
                    RequestIdsToStop = new List<Guid>();
                RequestIdsToStop.Add(value);
            }
        }
        
        [Newtonsoft.Json.JsonProperty("requestIdsToStop")]
        public List<Guid> RequestIdsToStop { get; set; }
    }
}
