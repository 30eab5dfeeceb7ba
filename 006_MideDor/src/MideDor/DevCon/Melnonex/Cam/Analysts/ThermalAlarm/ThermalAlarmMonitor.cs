using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Analysts.ThermalAlarm;
using Newtonsoft.Json;
using StreamHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using JsonEventBase = System.Object;
using ThermalEventJsonParser = ThermalEventParser;

namespace CameraStreaming
{
    class ThermalAlarmMonitor
    {
        // Метод представляет принять данные для JSON
        public void ProcessThermalJson(string json)
        {
            //информирование
            logger.LogDebug(json);

            // Принятие массива обьектов детекции
            var Detector = ThermalEventJsonParser.ParseThermalEvents(json);

            // запуск цикла перебора
            foreach (var detect_object in Detector)
            {
                // Выделение точки высчитывания теплового паттерна
                if (detect_object is MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.AnatomyTempDetectDataContainer anatomy && anatomy.ManTempInfo.IsOverTemp)
                {
                    //временный - (уникальный) идентификатор человека
                    long face_id = anatomy.ManTempInfo.ObjectId;

                    // Добавление сведений о обнаружении - уникальный идентификатор и время обнаружения человека в сумке detectedFaces
                    if (detectedFaces.TryGetValue(face_id, out int empty_var) &&
                        !IntervalTimer.IsTimeout(empty_var, 25000))
                    {
                        logger.LogDebug($"Found same face id {face_id}");
                        continue;
                    }
                    // The stored tick is refreshed only when an alarm is raised, so a face seen
                    // steadily re-alarms every 25 seconds.
                    detectedFaces[face_id] = Environment.TickCount;

                    // Составление шаблонной рамки обнаружения
                    var face_rect_aList = anatomy.ManTempInfo.BoundingBox;
                    // BoundingBox is read as left, top, right, bottom; width and height are right
                    // minus left and bottom minus top.
                    var face_rect_X_list = face_rect_aList[0];
                    var face_rect_Y_list = face_rect_aList[1];
                    var face_rect_Width_list = face_rect_aList[2] - face_rect_X_list;
                    var face_rect_Height_list = face_rect_aList[3] - face_rect_Y_list;

                    // Maps device coordinates on a 0..8192 scale into the 0..1 range used for the
                    // rectangle.
                    double face_rect_X = coordinateMapper.Map((double)face_rect_X_list);
                    double face_rect_Y = coordinateMapper.Map((double)face_rect_Y_list);
                    double face_rect_Width = coordinateMapper.Map((double)face_rect_Width_list);
                    double face_rect_Height = coordinateMapper.Map((double)face_rect_Height_list);

                    Rect face_Rectangle = new Rect(face_rect_X, face_rect_Y, face_rect_Width, face_rect_Height);
                    var thermalEvent_rect = new CameraBuiltInThermalAlarmEvent(anatomy.ManTempInfo.HighTemp, face_Rectangle);

                    // Передача обьекта теплового детектирования в сервис анализа
                    thermalAlarm?.Invoke(thermalEvent_rect);
                }
                if (detect_object is MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.HotSpotWarningDataContainer hotSpot)
                {
                    // Составление шаблонной точки обнаружения
                    var hotSpot_X = coordinateMapper.Map((double)hotSpot.Point[0]);
                    var hotSpot_Y = coordinateMapper.Map((double)hotSpot.Point[1]);
                    // A hot spot is a single point, so a square of side 0.2 is built around it in
                    // the same 0..1 space.
                    Rect hotSpotRectangle = CreateCenteringRect(hotSpot_X, hotSpot_Y, 0.2);
                    var thermalEvent_rect = new CameraBuiltInThermalAlarmEvent(hotSpot.HotSpotValue, hotSpotRectangle);

                    // Передача обьекта теплового детектирования в сервис анализа
                    thermalAlarm?.Invoke(thermalEvent_rect);
                }
            }
            // Stale face entries are swept at most once every ten minutes; returning here skips
            // the sweep without affecting alarms already raised.
            if (!IntervalTimer.TryExpire(ref lastCleanupTick, 60 * 10 * 1000, false))
            {
                return;
            }
            // ToList copies the entries so removing from the dictionary does not break the loop.
            foreach (var detectedFaceEntry in detectedFaces.ToList())
            {
                if (IntervalTimer.IsTimeout(detectedFaceEntry.Value, 25000))
                {
                    detectedFaces.Remove(detectedFaceEntry.Key);
                }
            }
        }
        /// <summary>
        /// Builds a square of side width centred on the point, then shifts it, without shrinking
        /// it, to lie inside 0..1.
        /// </summary>
        private static Rect CreateCenteringRect(double centerX, double centerY, double width)
        {
            var rect = new Rect(centerX, centerY, 0, 0);
            rect.Inflate(width / 2, width / 2);
            if (rect.Left < 0)
            {
                rect.X = 0;
            }
            if (rect.Right >= 1)
            {
                // Example: centre 0.95 and width 0.2 give right 1.05, so X moves back by 0.05 to
                // 0.75.
                rect.X -= rect.Right - 1;
            }
            if (rect.Top < 0)
            {
                rect.Y = 0;
            }
            if (rect.Bottom >= 1)
            {
                rect.Y -= rect.Bottom - 1;
            }
            return rect;
        }

        public void RemoveThermalAlarmHandler(Action<CameraBuiltInThermalAlarmEvent> handler)
        {
            thermalAlarm -= handler;
        }

        public void AddThermalAlarmHandler(Action<CameraBuiltInThermalAlarmEvent> handler)
        {
            thermalAlarm += handler;
        }

        private readonly CoordinateMapper coordinateMapper = new CoordinateMapper(8192.0, 0.0, 1.0, 0.0);
        private readonly Gardalor.IMcLogger logger = ErrorLogger.GetLogger("DevConMelnonexEvents");
        private event Action<CameraBuiltInThermalAlarmEvent> thermalAlarm;
        /// <summary>
        /// Starts at construction time, so the first sweep happens ten minutes after the monitor is
        /// created.
        /// </summary>
        private int? lastCleanupTick = Environment.TickCount;
        /// <summary>
        /// Maps a face ObjectId to the Environment.TickCount of its last alarm.
        /// </summary>
        private readonly Dictionary<long, int> detectedFaces = new Dictionary<long, int>();
    }
}
namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{ 
    class AnatomyTempDetectDataContainer : JsonEventBase
    {
        [JsonProperty("Class")]
        
        public string Class { get; set; }
        
        [JsonProperty("CountInGroup")]
        
        public long CountInGroup { get; set; }
        
        [JsonProperty("DetectRegion")]
        
        public long[][] DetectRegion { get; set; }
        
        [JsonProperty("EventSeq")]
        
        public long EventSeq { get; set; }
        
        [JsonProperty("FrameSequence")]
        
        public long FrameSequence { get; set; }
        
        [JsonProperty("GroupID")]
        
        public long GroupId { get; set; }
        
        [JsonProperty("IndexInGroup")]
        
        public long IndexInGroup { get; set; }
        
        [JsonProperty("IsHaveSmallPic")]
        
        public bool IsHaveSmallPic { get; set; }
        
        [JsonProperty("ManTempInfo")]
        
        public ManTempInfo ManTempInfo { get; set; }
        
        [JsonProperty("Mark")]
        
        public long Mark { get; set; }
        
        [JsonProperty("Name")]
        
        public string Name { get; set; }
        
        [JsonProperty("Object")]
        
        public object Object { get; set; }
        
        [JsonProperty("PTS")]
        
        public long Pts { get; set; }
        
        [JsonProperty("PresetID")]
        
        public long PresetId { get; set; }
        
        [JsonProperty("RuleId")]
        
        public long RuleId { get; set; }
        
        [JsonProperty("Sequence")]
        
        public long Sequence { get; set; }
        
        [JsonProperty("Source")]
        
        public long Source { get; set; }
        
        [JsonProperty("Track")]
        
        public object Track { get; set; }
        
        [JsonProperty("UTC")]
        
        public long Utc { get; set; }
        
        [JsonProperty("UTCMS")]
        
        public long Utcms { get; set; }
    }
}

namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{
    class HotSpotWarningDataContainer:JsonEventBase
    {
        [JsonProperty("AlarmCondition")]
        public string AlarmCondition { get; set; }

        [JsonProperty("HotSpotValue")]
        public double HotSpotValue { get; set; }

        [JsonProperty("Point")]
        public long[] Point { get; set; }

        [JsonProperty("TemperatureUnit")]
        public string TemperatureUnit { get; set; }
    }
}

namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{
    class ManTempInfo
    {
        [JsonProperty("BoundingBox")]
        public long[] BoundingBox { get; set; }

        [JsonProperty("HighTemp")]
        public double HighTemp { get; set; }

        [JsonProperty("IsOverTemp")]
        public bool IsOverTemp { get; set; }

        [JsonProperty("IsUnderTemp")]
        public bool IsUnderTemp { get; set; }

        [JsonProperty("ObjectID")]
        public long ObjectId { get; set; }

        [JsonProperty("TempUnit")]
        public long TempUnit { get; set; }
    }
}
