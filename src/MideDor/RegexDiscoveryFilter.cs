/*
 * A discovery filter that accepts a value when the given regular expression matches it, and passes
 * the priority on to DiscoveryFilterBase.
 */
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

namespace MideDor
{
    internal class RegexDiscoveryFilter : DiscoveryFilterBase
    {
        private readonly System.Text.RegularExpressions.Regex _regex;

        public RegexDiscoveryFilter(
            System.Text.RegularExpressions.Regex regex,
            BelravioPriority priority )
            : base(priority)
        {
            _regex = regex;
        }

        protected override bool MatchesValue( string value )
        {
            // IsMatch succeeds on a match anywhere in the value unless the pattern is anchored.
            return _regex.IsMatch(value);
        }
    }
}
