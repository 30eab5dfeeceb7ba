/*
 * Serializable set of three boolean drawing flags, for zones, tracks and track rectangles, created
 * only through Create; all start false.
 */
using System;
using System.Runtime.Serialization;

namespace Alrelin.ZalraRo
{
    [Serializable]
    public class TrackerVisualizerParams
    {
        /// <summary>
        /// OptionalField on each flag lets serialized data that lacks the field still load, leaving
        /// that flag false.
        /// </summary>
        [OptionalField]
        bool _isDrawZones;

        [OptionalField]
        bool _isDrawTracks;

        [OptionalField]
        bool _isDrawTrackRects;

        public static TrackerVisualizerParams Create()
        {
            return new TrackerVisualizerParams();
        }

        public bool IsDrawZones
        {
            set { _isDrawZones = value; }
            get { return _isDrawZones; }
        }
        public bool IsDrawTracks
        {
            set { _isDrawTracks = value; }
            get { return _isDrawTracks; }
        }
        public bool IsDrawTrackRects
        {
            set { _isDrawTrackRects = value; }
            get { return _isDrawTrackRects; }
        }

        /// <summary>
        /// Private, so Create is the only way to build an instance outside deserialization.
        /// </summary>
        private TrackerVisualizerParams()
        {

        }

        #region Version compatibility

        /// <summary>
        /// Empty hook after deserialization: absent optional fields keep their default false.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {          
           
        }

        #endregion
    }
}
