/*
 * A JSON record for one face in a faceCapture event. ParseJson compares CurrTemperature with
 * AlarmTemperature. When the threshold is reached, it maps FaceRect into the rectangle of the
 * raised event.
 */
using Newtonsoft.Json;

internal class FaceCaptureRecord
{
    [JsonProperty("faceId")]
    public long FaceId { get; set; }
    
    /// <summary>
    /// Gives the X, Y, Width and Height values that ParseJson maps into the event rectangle.
    /// </summary>
    [JsonProperty("faceRect")]
    public FaceDetail FaceRect { get; set; }
    
    [JsonProperty("contentID")]
    public string ContentId { get; set; }
    
    [JsonProperty("stayDuration")]
    public long StayDuration { get; set; }
    
    [JsonProperty("faceScore")]
    public long FaceScore { get; set; }
    
    [JsonProperty("captureEndMark")]
    [JsonConverter(typeof(MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json.StringToBoolJsonConverter))]
    public bool CaptureEndMark { get; set; }
    
    [JsonProperty("FacePictureRect")]
    public FaceRectangle FacePictureRect { get; set; }
    
    [JsonProperty("swingAngle")]
    public long SwingAngle { get; set; }
    
    [JsonProperty("tiltAngle")]
    public long TiltAngle { get; set; }
    
    [JsonProperty("pupilDistance")]
    public long PupilDistance { get; set; }
    
    [JsonProperty("livenessDetectionStatus")]
    public string LivenessDetectionStatus { get; set; }

    [JsonProperty("faceSnapThermometryEnabled")]
    [JsonConverter(typeof(MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json.StringToBoolJsonConverter))]
    public bool FaceSnapThermometryEnabled { get; set; }
    
    /// <summary>
    /// Decides the event together with AlarmTemperature: a face is skipped only when this value is
    /// strictly lower.
    /// </summary>
    [JsonProperty("currTemperature")]
    public double CurrTemperature { get; set; }
    
    [JsonProperty("isAbnomalTemperature")]
    [JsonConverter(typeof(MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json.StringToBoolJsonConverter))]
    public bool IsAbnomalTemperature { get; set; }
    
    [JsonProperty("thermometryUnit")]
    public string ThermometryUnit { get; set; }
    
    [JsonProperty("alarmTemperature")]
    public double AlarmTemperature { get; set; }
}
