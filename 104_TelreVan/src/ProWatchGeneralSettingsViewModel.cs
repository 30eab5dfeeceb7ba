/*
 * Holds editable copies of the connection settings for the settings view, validates the host, user
 * name and both ports as they change, and turns the edited values back into a settings object.
 * Each validated property setter stores the value and passes it to its own validator. The handler
 * for that validator's ValidationStatusChanged event stores the result in the matching
 * ValidationResult property, which the view can bind to. Dispose detaches those handlers, and
 * BuildSettings reads the current values when the edits are to be kept.
 */
using System;
using System.Linq.Expressions;
using GUISDK.Helpers;
using GUISDK.Validators;
using TelreVan.Settings;

internal class ProWatchGeneralSettingsViewModel : BaseViewModel, IDisposable
{
    #region Fields

    private readonly HostNameValidator _ipValidator;
    private readonly StringNotEmptyValidator _userNameValidator;
    private readonly PortValidator _restPortValidator;
    private readonly PortValidator _signalRPortValidator;

    #endregion

    #region Init

    /// <summary>
    /// Handlers are attached before the initial values are assigned, so any status change the
    /// validators raise for those values is already captured in the result properties.
    /// </summary>
    public ProWatchGeneralSettingsViewModel(ProWatchGeneralSettings s)
    {
        _ipValidator = new HostNameValidator();
        _ipValidator.ValidationStatusChanged += HandleIpValidationStatusChanged;

        _userNameValidator = new StringNotEmptyValidator();
        _userNameValidator.ValidationStatusChanged += HandleUserNameValidationStatusChanged;

        _restPortValidator = new PortValidator();
        _restPortValidator.ValidationStatusChanged += HandleRestPortValidationStatusChanged;

        _signalRPortValidator = new PortValidator();
        _signalRPortValidator.ValidationStatusChanged += HandleSignalRPortValidationStatusChanged;

        Ip = s.Ip;
        RestPort = s.RestPort;
        SignalRPort = s.SignalRPort;
        UserName = s.UserName;
        Password = s.Password;
    }

    #endregion

    #region Properties

    public string Ip
    {
        get { return NotifyPropertyGet(() => Ip); }
        set
        {
            NotifyPropertySet(() => Ip, value);
            _ipValidator.UpdateValidationObject(value);
        }
    }

    public int? SignalRPort
    {
        get { return NotifyPropertyGet(() => SignalRPort); }
        set
        {
            NotifyPropertySet(() => SignalRPort, value);
            _signalRPortValidator.UpdateValidationObject(value);
        }
    }

    public int? RestPort
    {
        get { return NotifyPropertyGet(() => RestPort); }
        set
        {
            NotifyPropertySet(() => RestPort, value);
            _restPortValidator.UpdateValidationObject(value);
        }
    }

    public string UserName
    {
        get { return NotifyPropertyGet(() => UserName); }
        set
        {
            NotifyPropertySet(() => UserName, value);
            _userNameValidator.UpdateValidationObject(value);
        }
    }

    /// <summary>
    /// Password has no validator, so any value, including empty or null, is accepted as is.
    /// </summary>
    public string Password
    {
        get { return NotifyPropertyGet(() => Password); }
        set { NotifyPropertySet(() => Password, value); }
    }

    /// <summary>
    /// This is set only by the matching validator event handler and never directly from the view.
    /// </summary>
    public ValidationResult IpValidationResult
    {
        get { return NotifyPropertyGet(() => IpValidationResult); }
        private set { NotifyPropertySet(() => IpValidationResult, value); }
    }

    public ValidationResult RestPortValidationResult
    {
        get { return NotifyPropertyGet(() => RestPortValidationResult); }
        private set { NotifyPropertySet(() => RestPortValidationResult, value); }
    }

    public ValidationResult SignalRPortValidationResult
    {
        get { return NotifyPropertyGet(() => SignalRPortValidationResult); }
        private set { NotifyPropertySet(() => SignalRPortValidationResult, value); }
    }

    public ValidationResult UserNameValidationResult
    {
        get { return NotifyPropertyGet(() => UserNameValidationResult); }
        private set { NotifyPropertySet(() => UserNameValidationResult, value); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Removes the four handlers attached in the constructor, so the validators' events no longer
    /// call into this instance. The validators themselves are left as they are.
    /// </summary>
    public void Dispose()
    {
        _ipValidator.ValidationStatusChanged -= HandleIpValidationStatusChanged;
        _userNameValidator.ValidationStatusChanged -= HandleUserNameValidationStatusChanged;
        _restPortValidator.ValidationStatusChanged -= HandleRestPortValidationStatusChanged;
        _signalRPortValidator.ValidationStatusChanged -= HandleSignalRPortValidationStatusChanged;
    }

    public ProWatchGeneralSettings BuildSettings()
    {
        // A null port becomes 0. Because the cast to ushort is unchecked by default, a value
        // outside 0 to 65535 wraps; for example, 70000 becomes 4464. Validation results are not
        // consulted here, so the caller decides whether invalid values may be built.
        return new ProWatchGeneralSettings
        {
            Ip = Ip,
            UserName = UserName,
            Password = Password,
            RestPort = (ushort)RestPort.GetValueOrDefault(),
            SignalRPort = (ushort)SignalRPort.GetValueOrDefault()
        };
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Each of the four handlers copies its validator's latest result into the matching result
    /// property, and no other code sets those properties.
    /// </summary>
    private void HandleSignalRPortValidationStatusChanged(ValidationResult validationResult)
    {
        SignalRPortValidationResult = validationResult;
    }

    private void HandleRestPortValidationStatusChanged(ValidationResult validationResult)
    {
        RestPortValidationResult = validationResult;
    }

    private void HandleIpValidationStatusChanged(ValidationResult validationResult)
    {
        IpValidationResult = validationResult;
    }

    private void HandleUserNameValidationStatusChanged(ValidationResult validationResult)
    {
        UserNameValidationResult = validationResult;
    }

    #endregion
}
