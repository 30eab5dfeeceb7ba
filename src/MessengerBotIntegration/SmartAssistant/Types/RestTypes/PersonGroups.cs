/*
 * Detailed person and group descriptions extend the short ones, and two paging containers each
 * carry a slice of short descriptions together with its offset, size and total count.
 */
namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    [Serializable]
    [GardalorSerializable]
    public class DetailedPersonDescription : ShortPersonDescription
    {
        /// <summary>
        /// Order 0 places these after the base properties, which use Order -1, so the id, names and
        /// time are written first.
        /// </summary>
        [JsonProperty("face_images", Order = 0)]
        public IEnumerable<string> FaceImagesInBase64 { get; set; }

        /// <summary>
        /// Groups carry only their ids here, not full group descriptions.
        /// </summary>
        [JsonProperty("groups", Order = 0)]
        public IEnumerable<GroupId> Groups { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class GroupId
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class DetailedGroupDescription : ShortGroupDescription
    {
        /// <summary>
        /// Also Order 0, so the color is written after all of the short group fields.
        /// </summary>
        [JsonProperty("color", Order = 0)]
        public string Color { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class FacesGroupsPortion
    {
        /// <summary>
        /// Offset, Portion and TotalCount are plain ints with no checks, so an offset past the
        /// total is not rejected here.
        /// </summary>
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("portion")]
        public int Portion { get; set; }

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        [JsonProperty("groups")]
        public IEnumerable<ShortGroupDescription> Groups { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class FacesPortion
    {
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("portion")]
        public int Portion { get; set; }

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        /// <summary>
        /// Pages hold short descriptions only, without face images or groups.
        /// </summary>
        [JsonProperty("faces")]
        public IEnumerable<ShortPersonDescription> Faces { get; set; }
    }
}
