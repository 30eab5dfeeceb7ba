/*
 * Abstract verificator base that holds one regex, possibly null, for subclasses to match against.
 */
using System.Text.RegularExpressions;

// верификатор с одной регуляркой
public abstract class SingleRegexVerificatorBase : VerificatorBase
{
    protected Regex _regex;

    protected SingleRegexVerificatorBase(Regex regex)
    {
        _regex = regex;
    }
}
