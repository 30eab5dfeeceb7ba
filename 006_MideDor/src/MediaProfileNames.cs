/*
 * Two constant media profile names, a main one and an alternate.
 */
using MideDor.DevCon.Panasonic.Models.SD;

public static class MediaProfileNames
{
	public const string MainProfileName = "mcMediaProfile";
	public const string AltProfileName = "mcAltMediaProfile";
}
