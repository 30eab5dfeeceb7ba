/// <summary>
/// The colour classes a colour belongs to. Hue sectors overlap at their edges, so a pixel's flags
/// (ColorConverter.GetColorFlags) may name two neighbouring hues; a cluster's class
/// (ColorConverter.ClassifyColor) names one.
/// </summary>
public struct ColorFlags
{
	public bool IsRed;
	public bool IsYellow;
	public bool IsGreen;
	public bool IsCyan;
	public bool IsBlue;
	public bool IsMagenta;
	public bool IsWhite;

	/// <summary>No hue: grey, white or black.</summary>
	public bool IsNeutral;

	/// <summary>A dark neutral; IsGray is a neutral neither dark nor light.</summary>
	public bool IsBlack;
	public bool IsGray;

	/// <summary>Between red and yellow (hue about 30 degrees).</summary>
	public bool IsOrange;

	/// <summary>A skin tone (ColorConverter.IsSkinTone).</summary>
	public bool IsSkin;

	/// <summary>A dark orange (ColorClusterAnalyzer merges it as a neutral).</summary>
	public bool IsBrown;

	public bool IsPrimary
	{
		get { return IsRed || IsGreen || IsBlue; }
	}
}
