/*
 * Serializable pair of boolean drawing flags, built only through Create because the constructor is
 * private; both flags start false.
 */
using System;
using System.Runtime.Serialization;

namespace Alrelin.ZalraRo
{
    [Serializable]
    public class PeopleCounterVisualizerParams
    {
        /// <summary>
        /// OptionalField lets serialized data without this field still deserialize, with the flag
        /// then left at its default false.
        /// </summary>
        [OptionalField]
        bool _isDrawPc = false;

        [OptionalField]
        bool _isDrawPcTracks = false;

        public static PeopleCounterVisualizerParams Create()
        {
            return new PeopleCounterVisualizerParams();
        }

        public bool IsDrawPc
        {
            set { _isDrawPc = value; }
            get { return _isDrawPc; }
        }
        public bool IsDrawPcTracks
        {
            set { _isDrawPcTracks = value; }
            get { return _isDrawPcTracks; }
        }
        private PeopleCounterVisualizerParams()
        {

        }

        #region Version compatibility

        /// <summary>
        /// Runs after deserialization but does nothing, so fields missing from the stream stay
        /// false.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {

        }

        #endregion
    }
}
