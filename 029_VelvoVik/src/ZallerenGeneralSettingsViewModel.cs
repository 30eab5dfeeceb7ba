/*
 * Holds an editable copy of the general connection settings for a settings view and reports
 * validation for each checked field. The public constructor copies a settings object into bindable
 * properties. Each setter stores the value and passes it to that field's validator, whose
 * ValidationStatusChanged event reaches a private handler that fills a matching read-only result
 * property. GetUpdatedSettings builds a fresh settings object from the current values, and Dispose
 * detaches handlers from the validators.
 */
using System;
using GUISDK.Helpers;
using GUISDK.Validators;
using VelvoVik.Settings;

internal class ZallerenGeneralSettingsViewModel :
    BaseViewModel, IDisposable {
    /// <summary>
    /// Each checked field has its own validator, and Password and IsSecureConnectionEnabled have
    /// none; separate PortValidator instances keep the REST and SignalR results independent.
    /// </summary>
    private readonly HostNameValidator _hostNameValidator;
    private readonly StringNotEmptyValidator _userNameValidator;
    private readonly PortValidator _restPortValidator;
    private readonly PortValidator _signalRPortValidator;
    private readonly StringNotEmptyValidator _clientIdValidator;

    /// <summary>
    /// Creates the validators and subscribes the handlers. It is private, so it runs only through
    /// the public constructor's this() call, before any setter reaches a validator.
    /// </summary>
    private ZallerenGeneralSettingsViewModel() {
        _hostNameValidator = new HostNameValidator();
        _userNameValidator = new StringNotEmptyValidator();
        _restPortValidator = new PortValidator();
        _signalRPortValidator = new PortValidator();
        _clientIdValidator = new StringNotEmptyValidator();

        _hostNameValidator.ValidationStatusChanged += HandleHostNameValidationStatusChanged;
        _userNameValidator.ValidationStatusChanged += HandleUserNameValidationStatusChanged;
        _restPortValidator.ValidationStatusChanged += HandleRestPortValidationStatusChanged;
        _signalRPortValidator.ValidationStatusChanged += HandleSignalRPortValidationStatusChanged;
        _clientIdValidator.ValidationStatusChanged += HandleClientIdValidationStatusChanged;
    }

    /// <summary>
    /// The values go through the property setters, so each validated field is checked against its
    /// initial value. This relies on this() having built the validators first; otherwise the
    /// setters would dereference null fields.
    /// </summary>
    public ZallerenGeneralSettingsViewModel(
        ZallerenGeneralSettings updatedSettings) : this() {
        HostName = updatedSettings.ServerPath;
        RestPort = updatedSettings.RestServerPort;
        SignalRPort = updatedSettings.SignalRServerPort;
        UserName = updatedSettings.UserName;
        Password = updatedSettings.Password;
        ClientId = updatedSettings.ClientId;
        IsSecureConnectionEnabled = updatedSettings.IsSecureConnectionEnabled;
    }

    /// <summary>
    /// The lambda identifies the property to the base-class get and set helpers, and the setter
    /// then hands the new text to the host-name validator.
    /// </summary>
    public string HostName {
        get { return NotifyPropertyGet(() => HostName); }
        set {
            NotifyPropertySet(() => HostName, value);
            _hostNameValidator.UpdateValidationObject(value);
        }
    }

    /// <summary>
    /// Nullable, so the property can hold no port; GetUpdatedSettings reads .Value, so both ports
    /// must be non-null before it is called.
    /// </summary>
    public int? SignalRPort {
        get { return NotifyPropertyGet(() => SignalRPort); }
        set {
            NotifyPropertySet(() => SignalRPort, value);
            _signalRPortValidator.UpdateValidationObject(value);
        }
    }

    public int? RestPort {
        get { return NotifyPropertyGet(() => RestPort); }
        set {
            NotifyPropertySet(() => RestPort, value);
            _restPortValidator.UpdateValidationObject(value);
        }
    }

    public string UserName {
        get { return NotifyPropertyGet(() => UserName); }
        set {
            NotifyPropertySet(() => UserName, value);
            _userNameValidator.UpdateValidationObject(value);
        }
    }

    public string Password {
        get { return NotifyPropertyGet(() => Password); }
        set { NotifyPropertySet(() => Password, value); }
    }

    public string ClientId {
        get { return NotifyPropertyGet(() => ClientId); }
        set {
            NotifyPropertySet(() => ClientId, value);
            _clientIdValidator.UpdateValidationObject(value);
        }
    }

    public bool IsSecureConnectionEnabled {
        get { return NotifyPropertyGet(() => IsSecureConnectionEnabled); }
        set { NotifyPropertySet(() => IsSecureConnectionEnabled, value); }
    }

    /// <summary>
    /// Written only by the validator handlers below, so the view can bind to the latest result for
    /// each field without reaching the validators.
    /// </summary>
    public ValidationResult HostNameValidationResult {
        get { return NotifyPropertyGet(() => HostNameValidationResult); }
        private set { NotifyPropertySet(() => HostNameValidationResult, value); }
    }

    public ValidationResult RestPortValidationResult {
        get { return NotifyPropertyGet(() => RestPortValidationResult); }
        private set { NotifyPropertySet(() => RestPortValidationResult, value); }
    }

    public ValidationResult SignalRPortValidationResult {
        get { return NotifyPropertyGet(() => SignalRPortValidationResult); }
        private set { NotifyPropertySet(() => SignalRPortValidationResult, value); }
    }

    public ValidationResult UserNameValidationResult {
        get { return NotifyPropertyGet(() => UserNameValidationResult); }
        private set { NotifyPropertySet(() => UserNameValidationResult, value); }
    }

    public ValidationResult ClientIdValidationResult {
        get { return NotifyPropertyGet(() => ClientIdValidationResult); }
        private set { NotifyPropertySet(() => ClientIdValidationResult, value); }
    }

    /// <summary>
    /// Unsubscribes the host name, user name and port handlers, so those validators stop calling
    /// into this view model.
    /// </summary>
    public void Dispose() {
        _hostNameValidator.ValidationStatusChanged -= HandleHostNameValidationStatusChanged;
        _userNameValidator.ValidationStatusChanged -= HandleUserNameValidationStatusChanged;
        _restPortValidator.ValidationStatusChanged -= HandleRestPortValidationStatusChanged;
        _signalRPortValidator.ValidationStatusChanged -= HandleSignalRPortValidationStatusChanged;
    }
    /// <summary>
    /// Builds a new settings object from the current property values; the object passed to the
    /// constructor is not changed. RestPort.Value and SignalRPort.Value throw
    /// InvalidOperationException if either port is null.
    /// </summary>
    public ZallerenGeneralSettings GetUpdatedSettings() {
        return new ZallerenGeneralSettings {
            ServerPath = HostName,
            UserName = UserName,
            Password = Password,
            RestServerPort = RestPort.Value,
            SignalRServerPort = SignalRPort.Value,
            ClientId = ClientId,
            IsSecureConnectionEnabled = IsSecureConnectionEnabled
        };
    }

    /// <summary>
    /// Each handler copies the reported result into its public result property, whose setter goes
    /// through NotifyPropertySet for the view.
    /// </summary>
    private void HandleSignalRPortValidationStatusChanged(ValidationResult validationResult) {
        SignalRPortValidationResult = validationResult;
    }

    private void HandleRestPortValidationStatusChanged(ValidationResult validationResult) {
        RestPortValidationResult = validationResult;
    }

    private void HandleHostNameValidationStatusChanged(ValidationResult validationResult) {
        HostNameValidationResult = validationResult;
    }

    private void HandleUserNameValidationStatusChanged(ValidationResult validationResult) {
        UserNameValidationResult = validationResult;
    }

    private void HandleClientIdValidationStatusChanged(ValidationResult validationResult) {
        ClientIdValidationResult = validationResult;
    }
}
