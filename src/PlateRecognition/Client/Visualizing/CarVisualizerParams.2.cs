/*
 * Holds the car panel display options that are persisted by serialization: view mode, automatic
 * selection, additional-info type, barrier display and grouping of identical plates. Every field
 * is marked OptionalField, so stored data lacking a field still deserializes, and that field keeps
 * its type's default.
 */
using System;
using System.Runtime.Serialization;

namespace PlateRecognition.Client.Visualizing
{
    [Serializable]
    [GardalorSerializable]
    public class CarVisualizerParams
    {
        [OptionalField]
        private CarPanelViewModes _viewMode;
        /// <summary>
        /// Kept as a disable flag, so an absent value (false) means auto-selection stays on.
        /// </summary>
        [OptionalField]
        private bool _disableAutoSelectNewRecord;
        [OptionalField]
        private CarPanelAdditionalInfoTypes _carPanelAdditionalInfoType;
        [OptionalField]
        private bool _isShowBarrier;
        [OptionalField]
        private bool _isGroupIdenticalPlates;

        public CarPanelViewModes ViewMode
        {
            get => _viewMode;
            set => _viewMode = value;
        }

        public bool DisableAutoSelectNewRecord
        {
            get => _disableAutoSelectNewRecord;
            set => _disableAutoSelectNewRecord = value;
        }
        
        public CarPanelAdditionalInfoTypes CarPanelAdditionalInfoType
        {
            get => _carPanelAdditionalInfoType;
            set => _carPanelAdditionalInfoType = value;
        }

        public bool IsShowBarrier
        {
            get => _isShowBarrier;
            set => _isShowBarrier = value;
        }

        public bool IsGroupIdenticalPlates
        {
            get => _isGroupIdenticalPlates;
            set => _isGroupIdenticalPlates = value;
        }
    }
}
