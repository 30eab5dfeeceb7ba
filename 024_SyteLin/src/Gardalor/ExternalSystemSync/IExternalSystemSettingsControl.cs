namespace Gardalor.ExternalSystemSync
{
    /// <summary>
    /// Written from RusGuardSyncSettingsControl and its factory's CreateControl: an external system's settings control
    /// in the client, which takes the settings as JSON and hands them back the same way.
    /// </summary>
    public interface IExternalSystemSettingsControl
    {
        void SetInitialSettings(string settingsJsonString);

        string GetSettingsJsonString();
    }
}
