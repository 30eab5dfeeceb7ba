/// <summary>
/// A name with its value, as the D-Link pan/tilt device (Gardalor.Devices.DLink.cs) pairs a command's URL with the
/// form text it posts there.
/// </summary>
public class NameValuePair
{
    public string Name { get; private set; }
    public string Value { get; private set; }

    public NameValuePair(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
