// The name-value pair the D-Link pan/tilt device (Gardalor.Devices.DLink.cs) names NameValuePair.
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
