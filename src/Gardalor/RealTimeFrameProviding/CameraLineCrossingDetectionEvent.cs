using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.Frames.Image;
using Gardalor.Frames.Video;


namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// Событие срабатывания опасной зоны
	/// </summary>
	[Serializable]
	[EventSaveable(EventSaveMode.Store, "cameralinecrossingdetection", EventGenerationFrequency.High)]
	[GardalorSerializable]
	[Guid("1975F3B0-EFE1-40C9-89AB-B4DC3DAEEA2D")]
	[EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.LineCrossingDetectionEvent")]
	[EventIsUsedInHttpApi]
	public class CameraLineCrossingDetectionEvent : RawEvent
	{
		/// <summary>
		/// Номер линии
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.LineId")]
		[EventFieldSaveableOrScenariesUsable(0, false, true)]
		public int LineId;
		/// <summary>
		/// Флаг активности линии
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.IsActive")]
		[EventFieldSaveableOrScenariesUsable(1, false, true)]
		public bool IsActive;

		/// <summary>
		/// Координаты первой точки линии опасной зоны
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(2, false, false)]
		public int Point1PositionX;

		/// <summary>
		/// Координаты первой точки линии опасной зоны
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(3, false, false)]
		public int Point1PositionY;

		/// <summary>
		/// Координаты второй точки линии опасной зоны
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(4, false, false)]
		public int Point2PositionX;

		/// <summary>
		/// Координаты второй точки линии опасной зоны
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(5, false, false)]
		public int Point2PositionY;

		/// <summary>
		/// Основной конструктор
		/// </summary>
		/// <param name="point1PositionX">Координата первой точки</param>
		/// <param name="point1PositionY">Координата первой точки</param>
		/// <param name="point2PositionX">Координата второй точки</param>
		/// <param name="point2PositionY">Координата второй точки</param>
		/// <param name="lineId">Номер сработавшей линии</param>
		/// <param name="isActive">Флаг активности линии</param>
		public CameraLineCrossingDetectionEvent(int point1PositionX, int point1PositionY, int point2PositionX, int point2PositionY,
			int lineId,	bool isActive)
		{
			Point1PositionX = point1PositionX;
			Point1PositionY = point1PositionY;
			Point2PositionX = point2PositionX;
			Point2PositionY = point2PositionY;
			LineId = lineId;
			IsActive = isActive;
		}

		/// <summary>
		/// Получение текстового описания происходящего, используется в случае, когда происходит попытка отобразить событие в формате любой локали сервера
		/// (например при отправке события клиенту по сети)
		/// </summary>
		/// <returns>Текстовое описание происходящего</returns>
		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			// The description is assembled from three translated pieces, for example "<analyst>.
			// <line crossing detected>. <line id caption> 2". The only difference between the
			// branches is which middle phrase is used for active and inactive.
			string cba = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");

			string lineIdCaption = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.LineId");

			// IsActive selects between a crossing start and an end-of-activity message, and LineId
			// is printed in both.
			if (IsActive)
			{
				string lineCrossingDetected = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.LineCrossingDetected");
				string body = string.Format("{0}. {1} {2}", lineCrossingDetected, lineIdCaption, LineId);
				return new EventTextDescription($"{cba}. {body}");
			}
			else
			{
				string lineCrossingActivityEnded = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.LineCrossingActivityEnded");
				string body = string.Format("{0}. {1} {2}", lineCrossingActivityEnded, lineIdCaption, LineId);
				return new EventTextDescription($"{cba}. {body}");
			}
		}
	}
}
