/*
 * Accepts a discovery response only when its first "DeviceType":"name" field, matched
 * case-insensitively, holds a name the given model regex matches.
 */
using System.Text.RegularExpressions;

using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

internal class ModelNameVerificator : DiscoveryVerificatorBase
{
    private readonly Regex _modelRegex;

    /// <summary>
    /// The closing quote must come right after the word characters, so a name with a hyphen or
    /// space there gives no match from that field.
    /// </summary>
    private static readonly Regex DeviceTypeRegex = new Regex("\\\"DeviceType\\\":\\\"(?<modelName>\\w+)\\\"", RegexOptions.IgnoreCase);

    public ModelNameVerificator(Regex modelRegex, BelravioPriority priority) : base(priority)
    {
        _modelRegex = modelRegex;
    }

    protected override bool MatchesResponse(string response)
    {
        Match match;

        match = DeviceTypeRegex.Match(response);
        if (!match.Success)
            return false;

        string model = match.Groups["modelName"].Value;

        return _modelRegex.IsMatch(model);
    }
}
