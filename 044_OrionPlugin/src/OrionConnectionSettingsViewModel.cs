/*
 * View model that exposes Orion connection settings as bindable properties. The constructor copies
 * each field from an OrionSettings, the UI edits those properties, and ToSettings builds a new
 * OrionSettings from their current values.
 */
using System.Runtime.CompilerServices;
using GUISDK.Helpers;
using OrionPlugin.FaceSync.Settings;

internal class OrionConnectionSettingsViewModel : BaseViewModel
{
    public OrionConnectionSettingsViewModel(OrionSettings rule)
    {
        OrionAddress = rule.Host;
        OrionPort = rule.Port;
        OrionLogin = rule.Login;
        OrionPassword = rule.Password;
        OrionIsSecureConnectionEnabled = rule.IsSecureConnectionEnabled;
    }

    /// <summary>
    /// Each getter and setter goes through the BaseViewModel helpers, keyed by the property the
    /// lambda refers to. No backing field is declared here.
    /// </summary>
    public string OrionLogin
    {
        get => NotifyPropertyGet(() => OrionLogin);
        set => NotifyPropertySet(() => OrionLogin, value);
    }

    public bool OrionIsSecureConnectionEnabled
    {
        get => NotifyPropertyGet(() => OrionIsSecureConnectionEnabled);
        set => NotifyPropertySet(() => OrionIsSecureConnectionEnabled, value);
    }

    public string OrionAddress
    {
        get => NotifyPropertyGet(() => OrionAddress);
        set => NotifyPropertySet(() => OrionAddress, value);
    }

    public int OrionPort
    {
        get => NotifyPropertyGet(() => OrionPort);
        set => NotifyPropertySet(() => OrionPort, value);
    }

    public string OrionPassword
    {
        get => NotifyPropertyGet(() => OrionPassword);
        set => NotifyPropertySet(() => OrionPassword, value);
    }

    public OrionSettings ToSettings()
    {
        // Arguments go in the order secure flag, host, port, login, password, which differs from
        // the order the constructor copies them.
        return new OrionSettings(OrionIsSecureConnectionEnabled, OrionAddress, OrionPort, OrionLogin, OrionPassword);
    }
}
