/*
 * Holds two serializable visualizer flags, whether to draw the counter and whether to draw its
 * tracks, both false by default; instances come only from Create because the constructor is
 * private.
 */
using System;

namespace PeopleCounting.Client
{
    [Serializable]
    [GardalorSerializable]
    public class PeopleCounterVisualizerParams
    {
        /// <summary>
        /// OptionalField lets serialized data without this field still deserialize, and the field
        /// is then left false.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        private bool _isDrawPc = false;

        [System.Runtime.Serialization.OptionalField]
        private bool _isDrawPcTracks = false;


        /// <summary>
        /// Показать обычный счетчик.
        /// </summary>
        public bool IsDrawPc
        {
            get
            {
                return _isDrawPc;
            }
            set
            {                
                _isDrawPc = value;
            }
        }

        /// <summary>
        /// Показать треки счетчика.
        /// </summary>
        public bool IsDrawPcTracks
        {
            get { return _isDrawPcTracks; }
            set { _isDrawPcTracks = value; }
        }

        public static PeopleCounterVisualizerParams Create()
        {
            var retObj = new PeopleCounterVisualizerParams();          

            return retObj;
        }

        private PeopleCounterVisualizerParams()
        {
            
        }

        [System.Runtime.Serialization.OnDeserialized()]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context) {
            
        }
    }
}
