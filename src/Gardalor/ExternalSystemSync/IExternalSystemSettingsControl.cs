namespace Gardalor.ExternalSystemSync
{
    /// <summary>
    /// An external system's settings control in the client, which takes the settings as JSON and hands them back the
    /// same way (RusGuardSyncSettingsControl and its factory's CreateControl).
    /// </summary>
    public interface IExternalSystemSettingsControl
    {
        void SetInitialSettings(string settingsJsonString);

        string GetSettingsJsonString();
    }
}
