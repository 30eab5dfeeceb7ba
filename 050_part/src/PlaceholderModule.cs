/// <summary>
/// Empty subclass that adds nothing to DefaultSettingsBase.
/// </summary>
public class PlaceholderModule : DefaultSettingsBase
{

}
