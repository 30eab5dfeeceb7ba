/*
 * Two verificators that sort by enum priority through EnumPriorityComparer rather than by regex
 * length. AdditionalParameterVerificator tests a single named additional parameter against its
 * regex. PrioritizedRegexVerificator reuses the brand and model cascade from DualRegexVerificator
 * unchanged and only adds the Priority used for ordering.
 */
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Comparers.EnumPriority;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Collections.Generic;
using System.Text.RegularExpressions;

// верификация по значению дополнительного параметра с приоритетом
public class AdditionalParameterVerificator : SingleRegexVerificatorBase, IPriorityVerificator
{
    readonly System.Enum _enum;

    readonly string _additionalName;

    public System.Enum Priority => _enum;

    protected override IComparer<IDeviceVerificator> SortComparer => _comparer;

    readonly IComparer<IDeviceVerificator> _comparer = new EnumPriorityComparer();

    public AdditionalParameterVerificator(Regex regex, string additionalName, System.Enum priority)
        : base(regex)
    {
        _enum = priority;
        _additionalName = additionalName;
    }

    /// <summary>
    /// This verificator can only allow a device or skip it, never deny one.
    /// </summary>
    public override VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        // A device that lacks the named parameter is skipped, not rejected.
        if (!deviceInformation.AdditionalParameters.TryGetValue(_additionalName, out string additionalValue))
            return VerificationType.Skip;

        // A null or empty value is treated as no match and falls through to Skip.
        if (!string.IsNullOrEmpty(additionalValue) && _regex.IsMatch(additionalValue))
            return VerificationType.Allowed;

        return VerificationType.Skip;
    }
}

// верификация по регуляркам бренда и модели с приоритетом
public class PrioritizedRegexVerificator : DualRegexVerificator, IPriorityVerificator
{
    protected override IComparer<IDeviceVerificator> SortComparer => _comparer;

    public System.Enum Priority { get; private set; }

    readonly IComparer<IDeviceVerificator> _comparer = new EnumPriorityComparer();

    public PrioritizedRegexVerificator(
        System.Enum priority,
        Regex brandRegex,
        Regex modelRegex,
        RegexVerificationFlags flags = RegexVerificationFlags.None)
        : base(brandRegex, modelRegex, flags)
    {
        Priority = priority;
    }

    /// <summary>
    /// Brand-only form: the base sets BrandVerificationOnly and passes a null model regex.
    /// </summary>
    public PrioritizedRegexVerificator(System.Enum priority, Regex brandRegex)
        : base(brandRegex)
    {
        Priority = priority;
    }
}
