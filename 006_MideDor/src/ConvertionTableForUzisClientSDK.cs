/*
 * Maps raw attribute values from camera alerts to dotted resource-key strings. Vehicle type names,
 * integer violation codes and color names each go through their own static, read-only dictionary.
 * Each of the three Translate methods does a single TryGetValue lookup and returns string.Empty
 * when the value is not a key, so callers get a blank field instead of an exception for anything
 * unmapped. String keys use the dictionaries' default comparer, which is ordinal and
 * case-sensitive, so input must match the key spelling exactly. Each table is built once, when its
 * class is first used.
 */
using System.Collections.Generic;

static class VehicleTypeConverter
{
	/// <summary>
	/// Returns the resource key for a vehicle type name. For example, "mediumBus" gives the Bus
	/// key, while "MediumBus" gives string.Empty because the match is case-sensitive. A null type
	/// makes TryGetValue throw ArgumentNullException instead of returning empty.
	/// </summary>
	static public string Translate(string type)
	{
		string converted;
		if (_vehicleTypeConvert.TryGetValue(type, out converted))
		{
			return converted;
		}
		else
		{
			// An unknown name falls through to an empty string, and PlateReading stores that as
			// its vehicle type.
			return string.Empty;
		}
	}

	/// <summary>
	/// Several source names collapse onto one key: largeBus and mediumBus both become Bus, and
	/// vehicle, smallCar and miniCar all become Vehicle, so the original name cannot be recovered
	/// from the result. Keys must stay unique, because the collection initializer calls Add and a
	/// duplicate would throw while the class initializes.
	/// </summary>
	private static readonly Dictionary<string, string> _vehicleTypeConvert =
		new Dictionary<string, string>
		{
			{ "largeBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus" },
			{ "truck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Truck" },
			{ "vehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
			{ "van", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Van" },
			{ "buggy", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Buggy" },
			{ "pedestrian", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Pedestrian" },
			{ "twoWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.TwoWheelVehicle" },
			{ "threeWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.ThreeWheelVehicle" },
			{ "SUVMPV", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.OffBroadway" },
			{ "mediumBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus" },
			{ "motorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.MotorVehicle" },
			{ "nonmotorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.NonmotorVehicle" },
			{ "smallCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
			{ "miniCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
			{ "pickupTruck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.PickupTruck" },
		};
}

/// <summary>
/// Turns the numeric illegal code from an alert into a violation resource key.
/// </summary>
static class ViolationConverter
{
	static public string Translate(int type)
	{
		string converted;
		// Integer keys need no null handling; any code missing from the table, including 0, yields
		// string.Empty.
		string viol = _violationConvert.TryGetValue(type, out converted) ? converted : string.Empty;
		return viol;

	}

	/// <summary>
	/// Many codes share one result: 23 distinct codes map to Overspeed, two each to LowSpeed,
	/// OccupyEmergencyLane and IllegalUTurn, and three to IllegalTurn. New codes must be unique
	/// keys, because the initializer's Add throws on a duplicate.
	/// </summary>
	private static readonly Dictionary<int, string> _violationConvert =
		new Dictionary<int, string>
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
				{ 1223, "Plugins.Cameras.Analysts.PlateRecognitionFields.Violation.PhoneCall" },
		};
}

static partial class ColorConverter
{
	/// <summary>
	/// Same lookup as the vehicle type table: a case-sensitive exact match, string.Empty for an
	/// unknown color, and ArgumentNullException for a null color.
	/// </summary>
	static public string Translate(string type)
	{
		string converted;
		if (_colorConvert.TryGetValue(type, out converted))
		{
			return converted;
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Both "blacks" and "black" yield the Black key. "deepBlue" and "blue", like "deepGray" and
	/// "gray", are separate keys with separate results.
	/// </summary>
	private static readonly Dictionary<string, string> _colorConvert =
		new Dictionary<string, string>
		{
			{ "white", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.White" },
			{ "silver", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Silver" },
			{ "gray", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Gray" },
			{ "blacks", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Black" },
			{ "black", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Black" },
			{ "red", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Red" },
			{ "deepBlue", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.DeepBlue" },
			{ "blue", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Blue" },
			{ "yellow", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Yellow" },
			{ "green", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Green" },
			{ "brown", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Brown" },
			{ "pink", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Pink" },
			{ "purple", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Purple" },
			{ "deepGray", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.DeepGray" },
			{ "cyan", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Cyan" },
			{ "orange", "Plugins.Cameras.Analysts.PlateRecognitionFields.Color.Orange" }
		};
}
