/*
 * Serializable visualiser options holding one flag, whether analyst results are shown, which
 * defaults to true. Instances come from Create. On deserialization the flag is set to true first,
 * then any value in the obsolete ShowAnalystResult parameter is moved into it and that parameter
 * is cleared.
 */
using System;
using System.Runtime.Serialization;

namespace ActivityMonitoring
{
    [Serializable]
    internal class VisualiserParams
    {
        [OptionalField]
        [Obsolete]
        public Gardalor.GUI.ParameterWithChangeHandler<bool> ShowAnalystResult;

        public bool IsShowAnalystResult
        {
            get { return _isShowAnalystResult; }
            set { _isShowAnalystResult = value; }
        }

        public static VisualiserParams Create()
        {
            return new VisualiserParams();
        }

        [OptionalField]
        private bool _isShowAnalystResult = true;

        private VisualiserParams()
        {
        }

        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            // Field initializers do not run on deserialization, so data without this field would
            // otherwise leave it false.
            _isShowAnalystResult = true;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (ShowAnalystResult != null)
            {
                IsShowAnalystResult = ShowAnalystResult.GetValue();
                ShowAnalystResult = null;
            }
        }
    }
}
