/*
 * Serializable viewer options with one flag, which controls whether analysis results are shown.
 * Callers get instances from Create. Deserialization runs two hooks: the first runs before fields
 * are read, and the second runs after and moves a value from the obsolete field into the flag.
 */
using System;
using Gardalor.Events;
using Gardalor.GUI;
using System.Runtime.Serialization;

namespace AbandonedObjectDetection
{
    [Serializable]
    public class VisualiserParams
    {
        [OptionalField] [Obsolete] public ParameterWithChangeHandler<bool> ShowAnalystResult;

        /// <summary>
        /// Optional; field initializers do not run during deserialization, so OnDeserializing
        /// sets it first and an old stream without this field reads true.
        /// </summary>
        [OptionalField] private bool _isShowAnalystResult = true;

        public bool IsShowAnalystResult
        {
            get { return _isShowAnalystResult; }

            set { _isShowAnalystResult = value; }
        }

        private VisualiserParams()
        {
        }

        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            _isShowAnalystResult = true;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // A stream that still holds the obsolete parameter overrides the flag with that
            // parameter's value. The field is then cleared, so a later save stores null for it.
            if (ShowAnalystResult != null)
            {
                IsShowAnalystResult = ShowAnalystResult.GetValue();
                ShowAnalystResult = null;
            }
        }

        public static VisualiserParams Create()
        {
            return new VisualiserParams();
        }
    }
}
