/*
 * Verifies devices by matching a model regex and a brand regex against the device's model name,
 * brand name and additional parameter values. Flags steer a cascade of checks: a full
 * model-and-brand match, then a model-only match, then a brand-only match. RegexVerificator adds
 * pattern lengths so that RegexComparer can sort the more specific verificators first.
 */
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Comparers.RegexLength;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public abstract class DualRegexVerificator : SingleRegexVerificatorBase
{
    /// <summary>
    /// May be null; every match helper returns false for a null regex.
    /// </summary>
    protected Regex BrandRegex;

    private readonly RegexVerificationFlags _flags;

    protected RegexVerificationFlags Flags => _flags;

    protected DualRegexVerificator(
        Regex brandRegex,
        Regex modelRegex,
        RegexVerificationFlags flags = RegexVerificationFlags.None)
        : base(modelRegex)
    {
        _flags = flags;
        BrandRegex = brandRegex;
    }

    // только по бренду
    protected DualRegexVerificator(
        Regex brandRegex)
        : base(null)
    {
        // The model regex passed to the base is null here, so any check that involves the model
        // can never succeed.
        _flags = RegexVerificationFlags.BrandVerificationOnly;
        BrandRegex = brandRegex;
    }

    /// <summary>
    /// Worked cases with no flags: if model and brand both match, the result is Allowed; if only
    /// the model matches, it is Allowed in the second stage; if only the brand matches, it is
    /// Denied; if neither matches, it stays Skip. With StrongCheckingOnly, anything short of a full
    /// match stays Skip. With BrandVerificationOnly, the first two stages can never allow, so a
    /// brand match gives Allowed and anything else gives Skip.
    /// </summary>
    public override VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        // по умолчанию пропускаем устройство
        // Skip будет возвращаться, например, если мы посоветовали игнорировать верификацию по доп. параметрам
        VerificationType type = VerificationType.Skip;

        IEnumerable<string> additionalParametersValue = deviceInformation.AdditionalParameters.Values;

        // Проверка по основному топу параметров
        bool isBrandMatch = RegexMatch(deviceInformation.ModelName, _regex) // проверка по модели (если модель не проверяется, то будет возвращен false)
                            && RegexMatch(deviceInformation.BrandName, BrandRegex); // проверка по бренду
        // The model and brand may be matched by different additional values, because each regex is
        // tested against the values on its own.
        bool isAdditionalMatch = !_flags.HasFlag(RegexVerificationFlags.ForbidUsingAdditionalParameters) // если проверка по доп. параметрам не отключена
                                 && RegexMatches(additionalParametersValue, _regex)
                                 && RegexMatches(additionalParametersValue, BrandRegex);

        // Because | binds tighter than &&, this reads as !BrandVerificationOnly && (isBrandMatch
        // || isAdditionalMatch).
        if (!_flags.HasFlag(RegexVerificationFlags.BrandVerificationOnly) && isBrandMatch | isAdditionalMatch)
            type = VerificationType.Allowed;
        else if (!_flags.HasFlag(RegexVerificationFlags.StrongCheckingOnly))
        {
            // Дополнительная проверка по моделе (бренд не совпал)
            bool modelMatchesOnly =
                RegexMatch(deviceInformation.ModelName, _regex); // здесь не проверяется запрет проверки по доп. параметрам 
            bool additionalMatchesOnly = !_flags.HasFlag(RegexVerificationFlags.ForbidUsingAdditionalParameters)
                                         && RegexMatches(deviceInformation.AdditionalParameters.Values, _regex);

            if (!_flags.HasFlag(RegexVerificationFlags.BrandVerificationOnly) && modelMatchesOnly | additionalMatchesOnly)
                type = VerificationType.Allowed;
            else
            {
                // Дополнительная проверка по брэнду (модель не совпала)
                bool brandMatchesOnly =
                    RegexMatch(deviceInformation.BrandName, BrandRegex); // здесь не проверяется модель, т.к. это уже было сделано ранее
                // Unlike the model-only stage, this check still honours
                // ForbidUsingAdditionalParameters.
                bool isAdditionalBrandCheckPossible =
                    RegexMatches(deviceInformation.AdditionalParameters.Values, BrandRegex) // если надо, то и здесь проверяем доп. параметры
                    && !_flags.HasFlag(RegexVerificationFlags.ForbidUsingAdditionalParameters);

                // A brand match without a model match rejects the device, unless the verificator
                // is checking the brand only.
                if (brandMatchesOnly || isAdditionalBrandCheckPossible)
                    type = _flags.HasFlag(RegexVerificationFlags.BrandVerificationOnly)
                        ? VerificationType.Allowed
                        : VerificationType.Denied;
            }
        }

        return type;
    }

    /// <summary>
    /// False for a null regex or a null or empty input, so a missing name never counts as a match.
    /// </summary>
    private bool RegexMatch(string inputValue, Regex regex)
    {
        return regex != null && !string.IsNullOrEmpty(inputValue) && regex.IsMatch(inputValue);
    }

    /// <summary>
    /// False for a null regex or a null collection, and also for an empty collection or one holding
    /// only null or empty values.
    /// </summary>
    private bool RegexMatches(IEnumerable<string> inputValues, Regex regex)
    {
        return regex != null
               && inputValues != null
               && inputValues.Any(inputValue => !string.IsNullOrEmpty(inputValue) && regex.IsMatch(inputValue));
    }
}

// верификация по регуляркам с сортировкой по их длине
public class RegexVerificator : DualRegexVerificator, IRegexLengthVerificator
{
    protected override IComparer<IDeviceVerificator> SortComparer => _comparer;

    public bool HasModelRegex { get; private set; }

    public int ModelRegexLength { get; private set; }

    /// <summary>
    /// The length is that of the pattern text from Regex.ToString, for example 8 for ^AB-\d+$. It
    /// is 0 when there is no brand regex.
    /// </summary>
    public int BrandRegexLength { get; private set; }

    private readonly IComparer<IDeviceVerificator> _comparer = new RegexComparer();

    public RegexVerificator(
        Regex brandRegex,
        Regex modelRegex,
        RegexVerificationFlags flags = RegexVerificationFlags.None)
        : base(brandRegex, modelRegex, flags)
    {
        InitializeBrandRegex();
        InitializeModelRegex();
    }

    /// <summary>
    /// Skips InitializeModelRegex, so HasModelRegex stays false and ModelRegexLength stays 0, which
    /// fits the null model regex passed to the base.
    /// </summary>
    public RegexVerificator(Regex brandRegex)
        : base(brandRegex)
    {
        InitializeBrandRegex();
    }

    protected void InitializeBrandRegex()
    {
        BrandRegexLength = BrandRegex == null
            ? 0
            : BrandRegex.ToString().Length;
    }

    protected void InitializeModelRegex()
    {
        HasModelRegex = _regex != null;
        ModelRegexLength = HasModelRegex
            ? _regex.ToString().Length
            : 0;
    }
}
