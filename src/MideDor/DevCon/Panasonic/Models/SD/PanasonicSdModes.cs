namespace MideDor.DevCon.Panasonic.Models.SD
{
    /// <summary>
    /// Whether the native correction library straightens the SD card video's lens distortion
    /// (PanasonicCorrectionNative.SetDistortionMode; set from ConnectionParameters.SDVideoCorrectionEnabled).
    /// </summary>
    public enum CorrectDistortionMode
    {
        Disabled = 0,
        Enabled = 1,
    }

    /// <summary>
    /// Whether the native correction library stabilizes the SD card video
    /// (PanasonicCorrectionNative.SetStabilizationMode; set from ConnectionParameters.SDVideoStabilizationEnabled).
    /// </summary>
    public enum StabilizationMode
    {
        Disabled = 0,
        Enabled = 1,
    }
}
