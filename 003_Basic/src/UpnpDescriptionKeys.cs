/// <summary>
/// String constants naming the keys under which UPnP device description fields are stored.
/// </summary>
public class UpnpDescriptionKeys
{
    public const string FriendlyNameKey = "FriendlyName";
    public const string DescriptionKey = "Description";
    public const string ModelNumberKey = "ModelNumber";
    public const string ModelDescriptionKey = "ModelDescription";
    public const string BaseUrlKey = "BaseUrl";
}
