/*
 * Turns the raw fields of one plate recognition event into a PlateEventData. Fixed tables
 * translate the vehicle type, colour and violation code into qualified name strings.
 * PlateEventData's constructor calls ViolationLookup, VehicleTypeLookup and ColorLookup once each,
 * and wraps the plate, time, direction, country and image in a PlateInfo. DirectionLookup is not
 * called here: its result reaches the constructor already resolved as the direction string. A
 * non-null key missing from a table never throws; it yields an empty string for the first three
 * lookups and "unknown" for directions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Immutable record of one recognition event: every field is readonly and assigned only in the
/// constructor, and the properties only read them back.
/// </summary>
internal class PlateEventData
{
	private readonly PlateInfo _plate;
	private readonly int _lane;
	private readonly Int32 _speed;
	/// <summary>
	/// Holds the looked-up violation name, not the raw integer code; a code missing from
	/// ViolationLookup leaves this empty.
	/// </summary>
	private readonly String _violation;
	/// <summary>
	/// Holds the translated type name; an unmapped raw type leaves this empty.
	/// </summary>
	private readonly String _vehicleType;
	/// <summary>
	/// Holds the translated colour name; an unmapped raw colour leaves this empty.
	/// </summary>
	private readonly String _color;
	private readonly int _confidence;

	public PlateInfo Plate => _plate;

	public int Lane => _lane;

	public Int32 Speed => this._speed;

	public string Violation => _violation;

	public string VehicleType => _vehicleType;

	public string Color => _color;

	public int Confidence => _confidence;

	/// <summary>
	/// Only violation, type and colour are translated; lane, speed and confidence are stored
	/// exactly as given. A null type or colour makes the dictionary lookup throw
	/// ArgumentNullException, so the object is never built in that case.
	/// </summary>
	public PlateEventData(string plate, DateTime captureTime, string direction, string country, byte[] image,
		int lane, Int32 speed, Int32 violation, String type, String color, Int32 confidence)
	{
		// PlateInfo assigns the image array to its field as is, so this object shares the caller's
		// array rather than a copy.
		_plate = new PlateInfo(plate, captureTime, direction, country, image);
		_lane = lane;
		_speed = speed;
		_violation = ViolationLookup.GetViolationName(violation);
		_vehicleType = VehicleTypeLookup.GetVehicleTypeName(type);
		_color = ColorLookup.GetColorName(color);
		_confidence = confidence;
	}
}

/// <summary>
/// Keys are matched with the default case-sensitive string comparer, so "LargeBus" would not match
/// "largeBus". Several keys share one name: largeBus and mediumBus both give the Bus name, and
/// vehicle, smallCar and miniCar all give the Vehicle name.
/// </summary>
internal static class VehicleTypeLookup
{
	/// <summary>
	/// Returns the mapped name or an empty string. For example, "smallCar" gives the Vehicle name,
	/// and "tractor" gives an empty string.
	/// </summary>
	public static string GetVehicleTypeName(string str)
	{
		if (!vehType.TryGetValue(str, out string value))
		{
			return string.Empty;
		}
		return value;
	}
	private static readonly Dictionary<String, String> vehType = new Dictionary<string, string>
	{
		{"largeBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus"},
		{"truck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Truck"},
		{"vehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle"},
		{"van", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Van"},
		{"buggy", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Buggy"},
		{"pedestrian", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Pedestrian"},
		{"twoWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.TwoWheelVehicle"},
		{"threeWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.ThreeWheelVehicle"},
		{"SUVMPV", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.OffBroadway"},
		{"mediumBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus"},
		{"motorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.MotorVehicle"},
		{"nonmotorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.NonmotorVehicle"},
		{"smallCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle"},
		{"miniCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle"},
		{"pickupTruck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.PickupTruck"}
	};
}

/// <summary>
/// Maps integer violation codes to qualified violation names. Many codes share one name, most of
/// all Overspeed; IllegalUTurn and IllegalTurn also have several codes each.
/// </summary>
internal static class ViolationLookup
{
	public static string GetViolationName(int i)
	{
		// On a miss TryGetValue leaves violation null, so the ?? on the next line turns it into an
		// empty string. For example, 1349 gives the Overspeed name, and 0 gives an empty string.
		violationType.TryGetValue(i, out string violation);
		return violation ?? string.Empty;
	}
	private static readonly Dictionary<int, string> violationType = new Dictionary<int, string>
	{
		{ 1301, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.WrongWayDriving" },
		{ 1625, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.RedLightRunning" },
		{ 13451, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.DrivingOnTheLaneLine" },
		{ 13453, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalLaneChange" },
		{ 1208, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.DrivingAgainstDirGuidance" },
		{ 1018, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.VehicleOnNonMotorLane" },
		{ 1019, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.OccupyDedicatedLane" },
		{ 1344, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.ProhibitionViolation" },
		{ 1228, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.OverstayAtIntersection" },
		{ 1349, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1350, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1352, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1628, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1629, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4609, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4610, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1632, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1633, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1636, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1722, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1723, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4706, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4707, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1721, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1726, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 1727, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4710, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4711, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 6046, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 6047, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 6048, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 6050, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.Overspeed" },
		{ 4306, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.LowSpeed" },
		{ 4016, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.LowSpeed" },
		{ 16251, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.StopVehicleWhenGreenLight" },
		{ 1211, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.StopVehicleAtIntersection" },
		{ 4614, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.OccupyEmergencyLane" },
		{ 4705, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.OccupyEmergencyLane" },
		{ 1240, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.SeatBeltUnbuckled" },
		{ 1345, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.OverYellowLine" },
		{ 1044, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalUTurn" },
		{ 1357, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.NotYieldToPedestrian" },
		{ 3001, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.PedestrianRunTheRedLight" },
		{ 13131, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalUTurn" },
		{ 9999, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalTurn" },
		{ 10460, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalTurn" },
		{ 12091, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.IllegalTurn" },
		{ 1223, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.PhoneCall" }
	};
}

/// <summary>
/// Two keys, "blacks" and "black", both map to the Black name; lookup is case-sensitive, so
/// "deepBlue" matches but "deepblue" does not.
/// </summary>
internal static class ColorLookup
{
	public static string GetColorName(string str)
	{
		// Returns an empty string for any unmapped colour, e.g. "beige"; a null colour throws from
		// TryGetValue instead.
		if (!colorCatrgories.TryGetValue(str, out string color))
		{
			return string.Empty;
		}
		return color;
	}
	private static readonly Dictionary<string, string> colorCatrgories = new Dictionary<string, string>
	{
		{ "white", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.White"},
		{ "silver", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Silver"},
		{ "gray", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Gray"},
		{ "blacks", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Black"},
		{ "black", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Black"},
		{ "red", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Red"},
		{ "deepBlue", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.DeepBlue"},
		{ "blue", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Blue"},
		{ "yellow", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Yellow"},
		{ "green", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Green"},
		{ "brown", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Brown"},
		{ "pink", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Pink"},
		{ "purple", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Purple"},
		{ "deepGray", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.DeepGray"},
		{ "cyan", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Cyan"},
		{ "orange", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Orange"}
	};
}

/// <summary>
/// Unlike the other tables, this one yields plain direction words rather than qualified names. Its
/// fallback is the literal "unknown" instead of an empty string.
/// </summary>
internal static class DirectionLookup
{
	public static string GetDirectionName(int val)
	{
		// For example, 4 gives "Westward", while 3 is absent from the table and gives "unknown".
		return directionGuidanceType.TryGetValue(val, out string direction) ? direction : "unknown";
	}
	private static readonly Dictionary<int, string> directionGuidanceType = new Dictionary<int, string>
	{
		{1, "Upward"},
		{2, "Downward"},
		{4, "Westward"},
		{5, "Northward"},
		{6, "Eastward"},
		{7, "Southward"}
	};
}
