using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace SmokeFireDetectorLogic
{
    /// <summary> Параметры визуализатора. </summary>
    [Serializable]
    [GardalorSerializable]
    public class VisualiserParams
    {
        /// <summary>
        /// Both flags default to true for new objects. On load, the optional fields stay true
        /// when they are absent.
        /// </summary>
        [OptionalField] private bool _isShowSmokeEvents = true;
        [OptionalField] private bool _isShowFireEvents = true;

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _isShowSmokeEvents = true;
            _isShowFireEvents = true;
        }

        /// <summary>
        /// The property names differ from the field names, so saved data follows the field names.
        /// </summary>
        [UsedImplicitly]
        public bool DrawFire
        {
            get => _isShowFireEvents;
            set => _isShowFireEvents = value;
        }

        [UsedImplicitly]
        public bool DrawSmoke
        {
            get => _isShowSmokeEvents;
            set => _isShowSmokeEvents = value;
        }
    }
}
