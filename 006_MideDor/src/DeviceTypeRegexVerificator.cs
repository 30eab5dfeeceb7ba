/*
 * Rejects a discovery response unless it holds a "DeviceType" field whose quoted value also
 * matches the model pattern given at construction.
 */
using System.Text.RegularExpressions;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;

internal class DeviceTypeRegexVerificator : DiscoveryFilterBase
{
	#region Static Fields

	/// <summary>
	/// The value must be word characters only, so a device type with spaces or hyphens fails this
	/// match and the response is rejected.
	/// </summary>
	private static readonly Regex DeviceTypePattern
			= new Regex(@"\""DeviceType\""\s*:\s*\""(?<modelName>\w+)\""", RegexOptions.IgnoreCase);

	private readonly Regex _modelPattern;

	#endregion

	#region Constructors

	public DeviceTypeRegexVerificator(Regex modelPattern, BelravioPriority priority)
			: base(priority)
	{
		_modelPattern = modelPattern;
	}

	#endregion

	#region Other Methods

	protected override bool MatchesValue(string response)
	{
		Match match = DeviceTypePattern.Match(response);
		if (!match.Success)
			return false;

		string modelName = match.Groups["modelName"].Value;
		return _modelPattern.IsMatch(modelName);
	}

	#endregion
}
