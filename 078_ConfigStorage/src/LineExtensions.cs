/*
 * Decides whether a PTZ command can be run with a given set of device capabilities by checking it
 * against a fixed table of predicates, each pairing one command type with the capability it needs.
 * A command counts as supported when any predicate in the table accepts it, so a command type that
 * has no entry is always reported as unsupported.
 */
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.PTZ;
using System.Linq;

static class LineExtensions
{
	private delegate bool PtzCapabilityPredicate(PtzCommand command, PtzCapabilities ptzCapabilities);

	/// <summary>
	/// The `is` checks also match subclasses of each command type; both move entries need at least
	/// one direction other than None.
	/// </summary>
	private static readonly PtzCapabilityPredicate[] _allSupports = new PtzCapabilityPredicate[]
	{
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is GoHomePtzCommand && ptzCapabilities.HomePositionSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is MovePtzCommand && ptzCapabilities.SupportedStepMoveDirections != PtzDirection.None,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is ZoomPtzCommand && ptzCapabilities.ZoomSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is StartMovePtzCommand && ptzCapabilities.SupportedContiniousMoveDirections != PtzDirection.None,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is StartZoomPtzCommand && ptzCapabilities.ContiniousZoomSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is MoveToPtzCommand && ptzCapabilities.MoveToSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is ShowRectPtzCommand && ptzCapabilities.AreaZoomSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is SetAutoFoucsPtzCommand && ptzCapabilities.AutoFocusSupports,
		(PtzCommand command, PtzCapabilities ptzCapabilities) => command is StartChangeFocusPtzCommand && ptzCapabilities.ContiniousFocusSupports
	};

	public static bool IsPtzCommandSupported(PtzCommand command, PtzCapabilities ptzCapabilities)
	{
		// Any stops at the first true predicate; e.g. a ZoomPtzCommand with ZoomSupports false
		// fails every entry and yields false, and a null command fails every `is` check without
		// reading the capabilities.
		return _allSupports.Any((PtzCapabilityPredicate a) => a(command, ptzCapabilities));
	}
} 
