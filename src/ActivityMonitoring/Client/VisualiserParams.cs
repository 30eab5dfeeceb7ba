/*
 * Serializable display options for the visualiser, holding whether zone results are shown.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.GUI;

namespace ActivityMonitoring.Client
{
    [Serializable]
    [GardalorSerializable]
    internal class VisualiserParams
    {
        public static VisualiserParams Create()
        {
            return new VisualiserParams();
        }

        private VisualiserParams()
        {}

        public bool IsShowAnalystResult { get { return _isShowAnalystResult; } set { _isShowAnalystResult = value; } }

        [OptionalField]
        private bool _isShowAnalystResult = true;

        [OptionalField]
        [Obsolete]
        public ParameterWithChangeHandler<bool> ShowAnalystResult;

        [OnDeserializing]
        private void OnDeserializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Standard deserialization skips field initializers, so the default of true is set
            // here for stored data that lacks the optional field.
            _isShowAnalystResult = true;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // For data stored with the obsolete ShowAnalystResult wrapper, the value is moved into
            // the plain flag and the wrapper is dropped.
            if (ShowAnalystResult != null)
            {
                IsShowAnalystResult = ShowAnalystResult.GetValue();
                ShowAnalystResult = null;
            }
        }  
    }
}
