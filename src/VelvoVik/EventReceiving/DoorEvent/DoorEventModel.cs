/*
 * Maps a JSON doorEvent object to a numeric door id and whether that door is locked.
 */
using Newtonsoft.Json;

namespace VelvoVik.EventReceiving.DoorEvent
{
    [JsonObject(Title = "doorEvent")]
    internal class DoorEventModel
    {
        [JsonProperty("doorId")]
        public int DoorId { get; set; }
        [JsonProperty("locked")]
        public bool Locked { get; set; }
    }
}
