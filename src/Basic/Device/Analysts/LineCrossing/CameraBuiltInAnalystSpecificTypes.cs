/*
 * Declares the line crossing event a camera analyst reports, a visualizer setup subclass of it,
 * and the description class for that analyst. The event holds a line number, an active flag, two
 * end points and the largest possible X and Y, all set through the constructors. Its text changes
 * with IsActive. After deserialization a zero maximum is replaced by 1000, which keeps streams
 * saved without those two fields usable. The subclass adds nothing but its own attributes and
 * forwards both constructors.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.LineCrossing
{
    /// <summary>
    /// Carries exactly the same data as CameraLineCrossingDetectionEvent; it differs only by its
    /// own Guid, by EventNotUseInScenarios and by having no EventSaveable, EventTreePath or
    /// localized-name attributes.
    /// </summary>
    [Serializable]
    [Guid("4319B546-2E51-4C1B-9197-730133B4961B")]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    public class CameraLineCrossingVisualizerSetupEvent : CameraLineCrossingDetectionEvent
    {
        /// <summary>
        /// Short form, forwarded to the base so points default to 0 and maxima to 1.
        /// </summary>
        public CameraLineCrossingVisualizerSetupEvent(int lineId, bool isActive)
            : base(lineId, isActive)
        {
        }

        /// <summary>
        /// Full form that forwards end points, line, flag and maxima unchanged to the base
        /// constructor.
        /// </summary>
        public CameraLineCrossingVisualizerSetupEvent(int point1PositionX,
                                                      int point1PositionY,
                                                      int point2PositionX,
                                                      int point2PositionY,
                                                      int lineId,
                                                      bool isActive,
                                                      int maximumPossiblePositionX,
                                                      int maximumPossiblePositionY)
            : base(point1PositionX,
                   point1PositionY,
                   point2PositionX,
                   point2PositionY,
                   lineId,
                   isActive,
                   maximumPossiblePositionX,
                   maximumPossiblePositionY)
        {
        }
    }

    [Serializable]
    [Guid("1975F3B0-EFE1-40C9-89AB-B4DC3DAEEA2D")]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.UnconditionallyAsEvent, "cameralinecrossingdetection", EventGenerationFrequency.Infrequent)]
    [EventIsUsedInHttpApiAttribute]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.LineCrossingDetectionEvent")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    public class CameraLineCrossingDetectionEvent : RawEvent
    {
        [EventFieldIsUsedInHttpApiAttribute]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.LineId")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        public int LineId;

        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldIsUsedInHttpApiAttribute]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.IsActive")]
        public bool IsActive;

        /// <summary>
        /// The line's end points, given as the first four constructor arguments; the short
        /// constructor sets all four to 0.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(2, false, false)]
        public int Point1PositionX;

        [EventFieldSaveableOrScenariesUsable(3, false, false)]
        public int Point1PositionY;

        [EventFieldSaveableOrScenariesUsable(4, false, false)]
        public int Point2PositionX;

        [EventFieldSaveableOrScenariesUsable(5, false, false)]
        public int Point2PositionY;

        /// <summary>
        /// OptionalField lets a serialized stream that lacks this field still deserialize; the
        /// field then reads 0 until OnDeserialized replaces it.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(6, false, false)]
        [System.Runtime.Serialization.OptionalField]
        public int MaximumPossiblePositionX;

        [EventFieldSaveableOrScenariesUsable(7, false, false)]
        [System.Runtime.Serialization.OptionalField]
        public int MaximumPossiblePositionY;

        /// <summary>
        /// For events that carry only a line number and a state: both points become (0, 0) and both
        /// maxima 1, so no maximum is 0 here.
        /// </summary>
        public CameraLineCrossingDetectionEvent(int lineId, bool isActive)
            : this(0, 0, 0, 0, lineId, isActive, 1, 1)
        {
        }
    
        public CameraLineCrossingDetectionEvent(int point1PositionX,
                                                int point1PositionY,
                                                int point2PositionX,
                                                int point2PositionY,
                                                int lineId,
                                                bool isActive,
                                                int maximumPossiblePositionX,
                                                int maximumPossiblePositionY)
        {
            Point1PositionX = point1PositionX;
            Point1PositionY = point1PositionY;
            Point2PositionX = point2PositionX;
            Point2PositionY = point2PositionY;
            LineId = lineId;
            IsActive = isActive;
            MaximumPossiblePositionX = maximumPossiblePositionX;
            MaximumPossiblePositionY = maximumPossiblePositionY;
        }

        /// <summary>
        /// Picks one of two localization keys by IsActive and formats the same layout either way;
        /// for an active event on LineId 2 the text is analyst label, ". ", detected label, ". ",
        /// line label, a space and "2". The converter is not used.
        /// </summary>
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string cameraBuiltInAnalystLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            string lineLocalizedName = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.LineId");
            if (IsActive)
            {
                string eventLocalizedDescription = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.LineCrossingDetected");
                string eventSpecificData = 
                    string.Format("{0}. {1} {2}", 
                                  eventLocalizedDescription,
                                  lineLocalizedName,
                                  LineId);

                return new Gardalor.Events.EventTextDescription(cameraBuiltInAnalystLocalizedName + ". " + eventSpecificData);
            }

            string endedLocalizedDescription = LocalizationProvider.Tr("Plugins.Cameras.Analysts.Events.LineCrossingActivityEnded");
            string endedSpecificData = 
                string.Format("{0}. {1} {2}",
                              endedLocalizedDescription,
                              lineLocalizedName,
                              LineId);

            return new Gardalor.Events.EventTextDescription(cameraBuiltInAnalystLocalizedName + ". " + endedSpecificData);
        }

        /// <summary>
        /// Runs after deserialization: 0 in either maximum, as left by a stream without that
        /// optional field or by an event built with an explicit 0, becomes 1000; values of 1 from
        /// the short constructor are kept.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            if ( MaximumPossiblePositionX == 0 )
            {
                MaximumPossiblePositionX = 1000;
            }

            if ( MaximumPossiblePositionY == 0 )
            {
                MaximumPossiblePositionY = 1000;
            }
        }
    }
}

public class LineCrossingDetectionAnalystDescription : CameraBuiltInAnalystDescription
{
    public override Guid GetAnalystId()
    {
        return m_LineCrossingDetectionAnalystCommonId;
    }

    public override string GetAnalystName()
    {
        return m_AnalystNameLocalizationId;
    }

    public override string GetRemarks()
    {
        return m_DescriptionLocalizationId;
    }

    private readonly Guid m_LineCrossingDetectionAnalystCommonId = AnalystGuids.AnalystId1;
    private readonly string m_AnalystNameLocalizationId = "Plugins.Cameras.Analysts.LineCrossingDetectionAnalystName";
    private readonly string m_DescriptionLocalizationId = string.Empty;
}
