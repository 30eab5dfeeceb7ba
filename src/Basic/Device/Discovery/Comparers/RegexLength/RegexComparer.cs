/*
 * Puts verificators with a model regex first, then longer model patterns, then longer brand
 * patterns. For example, model lengths 10 and 6 give 6 - 10 = -4, which places the 10-character
 * pattern first.
 */
namespace Basic.Device.Discovery.Comparers.RegexLength
{
    public class RegexComparer : VerificatorComparerBase<IRegexLengthVerificator>
    {
        protected override int Compare(IRegexLengthVerificator verificator, IRegexLengthVerificator otherVerificator)
        {
            if (verificator.HasModelRegex && !otherVerificator.HasModelRegex)
                return -1;
            if (!verificator.HasModelRegex && otherVerificator.HasModelRegex)
                return 1;

            int modelLengthDelta = otherVerificator.ModelRegexLength - verificator.ModelRegexLength;
            if (modelLengthDelta != 0) // нам неинтересно, что совпадает, а интересна только длина
                return modelLengthDelta;

            return otherVerificator.BrandRegexLength - verificator.BrandRegexLength;
        }
    }
}
