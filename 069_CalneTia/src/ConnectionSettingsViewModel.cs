/*
 * Holds the editable connection fields for a settings form. Host name, HTTP port and user name
 * each pass their new value to their own validator on every set. Each validator reports back
 * through its ValidationStatusChanged event, and the matching handler stores that result in a
 * bindable ValidationResult property. Password and the secure-connection flag are stored without
 * checks. Dispose detaches the three handlers, and GetGeneralSettings builds a new settings object
 * from the current field values.
 */
using System;
using GUISDK.Helpers;
using GUISDK.Validators;
using CalneTia.Settings;

class ConnectionSettingsViewModel : BaseViewModel, IDisposable
{
    readonly HostNameValidator _hostNameValidator = new HostNameValidator();
    readonly StringNotEmptyValidator _userNameValidator = new StringNotEmptyValidator();
    readonly PortValidator _httpPortValidator = new PortValidator();

    public ConnectionSettingsViewModel(BiostarGeneralSettings generalSettings)
    {
        // Handlers are attached before the initial values are assigned below, so any status a
        // validator raises for those values reaches the result properties.
        _hostNameValidator.ValidationStatusChanged += HandleHostNameValidationStatusChanged;
        _userNameValidator.ValidationStatusChanged += HandleUserNameValidationStatusChanged;
        _httpPortValidator.ValidationStatusChanged += HandleHttpPortValidationStatusChanged;

        HostName = generalSettings.ServerPath;
        HttpServerPort = generalSettings.HttpServerPort;
        UserName = generalSettings.UserName;
        Password = generalSettings.Password;
        IsSecureConnectionEnabled = generalSettings.IsSecureConnectionEnabled;
    }

    public string HostName
    {
        get => NotifyPropertyGet(() => HostName);
        set
        {
            NotifyPropertySet(() => HostName, value);
            _hostNameValidator.UpdateValidationObject(value);
        }
    }

    /// <summary>
    /// Nullable so an empty or unparsed input can be held while the validator reports it.
    /// </summary>
    public int? HttpServerPort
    {
        get => NotifyPropertyGet(() => HttpServerPort);
        set
        {
            NotifyPropertySet(() => HttpServerPort, value);
            _httpPortValidator.UpdateValidationObject(value);
        }
    }

    public string UserName
    {
        get => NotifyPropertyGet(() => UserName);
        set
        {
            NotifyPropertySet(() => UserName, value);
            _userNameValidator.UpdateValidationObject(value);
        }
    }

    public string Password
    {
        get => NotifyPropertyGet(() => Password);
        set => NotifyPropertySet(() => Password, value);
    }

    public bool IsSecureConnectionEnabled
    {
        get => NotifyPropertyGet(() => IsSecureConnectionEnabled);
        set => NotifyPropertySet(() => IsSecureConnectionEnabled, value);
    }

    public ValidationResult HostNameValidationResult
    {
        get => NotifyPropertyGet(() => HostNameValidationResult);
        private set => NotifyPropertySet(() => HostNameValidationResult, value);
    }

    /// <summary>
    /// Despite its name, this receives the result of the HTTP port validator.
    /// </summary>
    public ValidationResult RestPortValidationResult
    {
        get => NotifyPropertyGet(() => RestPortValidationResult);
        private set => NotifyPropertySet(() => RestPortValidationResult, value);
    }

    public ValidationResult UserNameValidationResult
    {
        get => NotifyPropertyGet(() => UserNameValidationResult);
        private set => NotifyPropertySet(() => UserNameValidationResult, value);
    }

    /// <summary>
    /// Returns a new object instead of changing the one given to the constructor. Reading
    /// HttpServerPort.Value requires a port to be set: when it is null, this throws
    /// InvalidOperationException.
    /// </summary>
    public BiostarGeneralSettings GetGeneralSettings()
    {
        var newGeneralSettings = new BiostarGeneralSettings
        {
            ServerPath = HostName,
            UserName = UserName,
            Password = Password,
            HttpServerPort = HttpServerPort.Value,
            IsSecureConnectionEnabled = IsSecureConnectionEnabled
        };

        return newGeneralSettings;
    }

    void HandleHttpPortValidationStatusChanged(ValidationResult validationResult)
    {
        RestPortValidationResult = validationResult;
    }

    void HandleHostNameValidationStatusChanged(ValidationResult validationResult)
    {
        HostNameValidationResult = validationResult;
    }

    void HandleUserNameValidationStatusChanged(ValidationResult validationResult)
    {
        UserNameValidationResult = validationResult;
    }

    /// <summary>
    /// Only detaches the three validator handlers. The validators themselves are not disposed here.
    /// </summary>
    public void Dispose()
    {
        _hostNameValidator.ValidationStatusChanged -= HandleHostNameValidationStatusChanged;
        _userNameValidator.ValidationStatusChanged -= HandleUserNameValidationStatusChanged;
        _httpPortValidator.ValidationStatusChanged -= HandleHttpPortValidationStatusChanged;
    }
}
