/*
 * REST body for a channel's people-counter settings. Every field is nullable, so a request can
 * leave any field out and a reader can tell "not sent" apart from a default such as false or 0.
 * The three enum fields carry StringEnumConverter, so Json.NET reads and writes them by member
 * name rather than by number.
 */
using System;
using Gardalor.Analysis.TrackerNS;
using Newtonsoft.Json.Converters;

namespace ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting
{
    [Serializable]
    internal class RestPeopleCounterSettings
    {
        #region Constructors

        public RestPeopleCounterSettings()
        {

        }

        #endregion

        #region Rest properties

        public bool? Enabled;

        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public RestPeopleCounterCountingMethod? CountingMethod;

        public float? ObjWidth;
        public float? ObjHeight;
        public double? LineBeginX;
        public double? LineBeginY;
        public double? LineEndX;
        public double? LineEndY;

        public bool? CountingInversedDirection;
        public bool? UseChannelResetCounterSettings;
        public DateTime? ZeroCountingTimeUTC;
        public int? IntervalInHours;

        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public PeopleCountingVariant? PeopleCountingVariant;
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public OpticalFlowSensitivity? Sensitivity;
        public bool? ProcessFullFrame;

        #endregion
    }

}
