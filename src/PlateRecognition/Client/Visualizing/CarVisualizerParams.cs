/*
 * Serializable car panel settings: view mode, auto-selection, info type, barrier display and
 * grouping of identical plates, each exposed as a plain property over its field. With
 * [OptionalField], data serialized without one of these fields still deserializes, and that field
 * keeps its default of false or the enum's zero value.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.RealTimeFrameProviding;
using PlateRecognition.Client.Visualizing;

namespace PlateRecognition.Client.Visualizing
{
    [Serializable]
    [GardalorSerializable]
    internal class CarVisualizerParams
    {
        #region Private Fields

        [OptionalField] private CarPanelViewModes _viewMode;
        /// <summary>
        /// Stored as a disabling flag, so the default of false keeps auto-selection on.
        /// </summary>
        [OptionalField] private bool _disableAutoSelectNewRecord;
        [OptionalField] private CarPanelAdditionalInfoTypes _carPanelAdditionalInfoType;
        [OptionalField] private bool _isShowBarrier;
        [OptionalField] private bool _isGroupIdenticalPlates;

        #endregion


        #region Public Properties

        public CarPanelViewModes ViewMode
        {
            get => _viewMode;
            set => _viewMode = value;
        }

        public bool DisableAutoSelectNewRecord
        {
            set => _disableAutoSelectNewRecord = value;
            get => _disableAutoSelectNewRecord;
        }

        public CarPanelAdditionalInfoTypes CarPanelAdditionalInfoType
        {
            set => _carPanelAdditionalInfoType = value;
            get => _carPanelAdditionalInfoType;
        }

        public bool IsShowBarrier
        {
            set =>_isShowBarrier = value;
            get=>_isShowBarrier;
        }
        public bool IsGroupIdenticalPlates
        {
            set => _isGroupIdenticalPlates = value;
            get => _isGroupIdenticalPlates;
        }
        #endregion
    }

}
