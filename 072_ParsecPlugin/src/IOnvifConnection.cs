/// <summary>
/// What the ONVIF connection test (GeneralSettingsViewModel_OnvifConnection) reads from the settings holding it: the
/// Parsec server's address (ParsecGeneralSettingsViewModel passes itself).
/// </summary>
internal interface IOnvifConnection
{
    string Address { get; }
}
