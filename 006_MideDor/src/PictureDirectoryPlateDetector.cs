/*
 * Polls a camera for plates newer than a stored time, downloads each plate's picture from a
 * directory the camera reports, and raises one event per plate. Initialize must succeed first,
 * because it sets the camera time zone (through the base), the picture directory and the start
 * time. Each ProcessPlates call posts the stored time, parses the reply and moves the stored time
 * forward to the newest picture seen.
 */
using System;
using System.Globalization;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Events;

/// <summary>
/// Represents an auxiliary entity for polling events from a camera supporting ISAPI/traffic channel.
/// </summary>
internal class PictureDirectoryPlateDetector : PlateDetectorBase
{
    private string _pictureDirectory;
    /// <summary>
    /// Held in camera local time, because it is sent to the camera and compared with times parsed
    /// from picture names.
    /// </summary>
    private DateTime _lastPictureTime;

    public PictureDirectoryPlateDetector(ConnectionParameters conParameters, NetworkCredential credential)
        : base(conParameters, credential)
    { }

    public override bool Initialize()
    {
        base.Initialize();
        string directory = RequestPictureDirectory();
        if (directory == null)
        {
            Logger.LogError("Can not start receiving plates events. Picture directory is not recognized.");
            return false;
        }

        _pictureDirectory = directory;
        // Because polling starts at the current time, plates stored before startup are never
        // requested.
        _lastPictureTime = TimeZoneInfo.ConvertTime(DateTime.Now, LocalTimeZone);
        return true;
    }

    public override void ProcessPlates(System.Threading.CancellationToken token)
    {
        string response = RequestPlates(_lastPictureTime);
        var plates = PlateListParser.ParsePlateList(response);
        HandlePlates(plates);
    }

    private string RequestPictureDirectory()
    {
        string response = HttpRequestHelper.ExecuteGetRequest(PlateDetectorBase.DefaultEndpoint, ConParams, "/ISAPI/Traffic/channels/1/vehicleDetect/config");
        string directory = VehicleDetectConfigParser.ExtractRelativePath(response);
        return directory;
    }

    private string RequestPlates(DateTime afterTime)
    {
        // The format writes 17 digits and then a literal 0, the same layout used below to parse
        // picture names.
        string request = string.Format("<AfterTime><picTime>{0:yyyyMMddHHmmssfff0}</picTime></AfterTime>", afterTime);
        string response = HttpRequestHelper.ExecutePostRequest(PlateDetectorBase.DefaultEndpoint, ConParams, "/ISAPI/Traffic/channels/1/vehicleDetect/plates", request);
        return response;
    }

    private void HandlePlates(PlateList plates)
    {
        bool hasPlates = plates.Plates != null && plates.Plates.Length != 0;
        if (!hasPlates)
        {
            return;
        }

        // The stored time moves only after the whole loop finishes, so an exception partway
        // through leaves it unchanged and the next poll asks from the same time again.
        var latestTime = _lastPictureTime;
        foreach (var plate in plates.Plates)
        {
            var picturePath = string.Format("/{0}{1}.jpg", _pictureDirectory, plate.PicName);
            byte[] picture = HttpRequestHelper.ExecuteGetRequestBytes(PlateDetectorBase.DefaultEndpoint, ConParams, picturePath);
            // The picture name itself is the capture time in camera local time; a name in any
            // other layout throws here.
            DateTime pictureTime = DateTime.ParseExact(plate.PicName, "yyyyMMddHHmmssfff0", CultureInfo.InvariantCulture);
            if (pictureTime > latestTime)
            {
                latestTime = pictureTime;
            }
            DateTime captureTimeUtc = TimeZoneInfo.ConvertTimeToUtc(pictureTime, LocalTimeZone);
            var plateEvent = new CameraBuiltInPlateRecognitionEvent(plate.PlateNumber, plate.Direction, picture, plate.Country, plate.LaneNo, captureTimeUtc);
            OnPlateFound(plateEvent);
        }

        _lastPictureTime = latestTime;
    }
}
