// Moved whole out of the out CameraStreaming/MelnonexAudioProvider.cs: the name-value pair the D-Link pan/tilt device
// (Gardalor.Devices.DLink.cs) names NameValuePair, in place of the written NameValuePair.cs.
namespace CameraStreaming
{
  public class StringPair
  {
    public readonly string Key = "";
    public readonly string Value = "";
    
    public StringPair(string key, string value)
    {
      Key = key;
      Value = value;
    }
  }
}
