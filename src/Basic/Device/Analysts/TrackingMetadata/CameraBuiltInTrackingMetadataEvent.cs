using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.TrackingMetadata
{
    /// <summary>
    /// События, обнаруженные встренным в камеру детектором
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("F14BCE88-A90A-4639-A386-2219A5D450DE")]
    [EventNotUseInScenarios]
    public class CameraBuiltInTrackingMetadataEvent : RawEvent
    {
        /// <summary>
        /// Has no description override and is marked EventNotUseInScenarios. Properties are set
        /// only here.
        /// </summary>
        public CameraBuiltInTrackingMetadataEvent(int objectId, TrackingObjectType objectType, 
            TrackingObjectSubType objectSubType, PointF centerOfGravity, List<PointF> areaNormalizedPoints)
        {
            ObjectId = objectId;
            ObjectType = objectType;
            ObjectSubType = objectSubType;
            CenterOfGravity = centerOfGravity;
            // The list is kept as passed, so later changes by the caller show through.
            AreaNormalizedPoints = areaNormalizedPoints;
        }

        /// <summary>
        /// ID детектируемого объекта
        /// </summary>
        public int ObjectId { get; }

        /// <summary>
        /// Тип детектируемого объекта
        /// </summary>
        public TrackingObjectType ObjectType { get; }

        /// <summary>
        /// Подтип детектируемого объекта
        /// </summary>
        public TrackingObjectSubType ObjectSubType { get; }

        /// <summary>
        /// Координаты положения центра тяжести детектируемого объекта
        /// </summary>
        public PointF CenterOfGravity { get; }

        /// <summary>
        /// Точки, составляющие область пересечения с тревожной зоной детектируемого объекта
        /// </summary>
        public List<PointF> AreaNormalizedPoints { get; }
    }
}
