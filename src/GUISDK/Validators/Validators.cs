using System;

namespace GUISDK.Validators
{
    public enum ValidationStatus
    {
        Valid,
        Invalid,
        // people counting: the report settings' validator names these
        Success = Valid,
        InProgress = Invalid,
        // Parsec's general settings: the status of a field that passed
        NoError = Valid,
        // face recognition: the scheduled report's groups validator names these
        Successful = Valid,
        Error = Invalid,
        // 091's scheduled report's groups converter (no message: nothing to flag; a message: wrong)
        Undefined = Valid,
        Wrong = Invalid
    }

    /// <summary>The outcome of checking one value a user entered.</summary>
    public class ValidationResult
    {
        public ValidationResult(ValidationStatus status)
        {
            Status = status;
        }

        public ValidationResult(ValidationStatus status, string message) : this(status)
        {
            Message = message;
        }

        public ValidationStatus Status { get; }

        public string Message { get; }

        public bool IsValid => Status == ValidationStatus.Valid;
    }

    /// <summary>
    /// Checks the value a settings field holds each time it changes (UpdateValidationObject) and tells the outcome
    /// (ValidationStatusChanged).
    /// </summary>
    public abstract class Validator
    {
        public event Action<ValidationResult> ValidationStatusChanged;

        public void UpdateValidationObject(object value)
        {
            var result = new ValidationResult(IsValid(value) ? ValidationStatus.Valid : ValidationStatus.Invalid);
            ValidationStatusChanged?.Invoke(result);
        }

        protected abstract bool IsValid(object value);
    }

    /// <summary>A host name or IP address.</summary>
    public class HostNameValidator : Validator
    {
        protected override bool IsValid(object value)
        {
            var hostName = value as string;
            return !string.IsNullOrWhiteSpace(hostName) && Uri.CheckHostName(hostName.Trim()) != UriHostNameType.Unknown;
        }
    }

    /// <summary>A text that is not empty.</summary>
    public class StringNotEmptyValidator : Validator
    {
        protected override bool IsValid(object value)
        {
            return !string.IsNullOrEmpty(value as string);
        }
    }

    /// <summary>A TCP/UDP port, 1 to 65535.</summary>
    public class PortValidator : Validator
    {
        protected override bool IsValid(object value)
        {
            return value is int port && port > 0 && port <= 65535;
        }
    }
}
