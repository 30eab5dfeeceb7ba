/*
 * Defines the event sub-type codes for the BeltaNo integration as an int-backed enum. Each member
 * has a fixed number and a DescriptionAttribute string that serves as a translation key. To get
 * from a raw code to its key, cast the int to this type, take ToString to get the member name, and
 * read the DescriptionAttribute on the field of that name through reflection. The using directive
 * is needed only for DescriptionAttribute. The type has no state and no methods, so calls need no
 * order; the codes run from 1 to 217, and 198 has no member.
 */
using System.ComponentModel;

namespace MiteNo
{
	/// <summary>
	/// Being internal, the enum is visible only inside its own assembly, but any int already stored
	/// or exchanged keeps whatever member its number now names, so renumbering changes the meaning
	/// of existing data. There is no [Flags] attribute, so each value is one whole code, not a set
	/// of bits. For example, DeviceStateChanged (1) | DriverMethodCall (2) is 3, which is
	/// ControllerTamperAlarm, not a combination of the two.
	/// </summary>
	internal enum BeltaNoEventSubType
	{
		/// <summary>
		/// Numbering starts at 1, so default(BeltaNoEventSubType), which is 0, is not a named
		/// member. A zero or any other unlisted code still converts to this enum without error,
		/// because C# enums accept any value of the underlying int. Code that needs a real event
		/// should check with Enum.IsDefined, or handle the unnamed case, before reading the
		/// Description. Reading the attribute by member name finds nothing for an unnamed value.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceStateChanged")]
		DeviceStateChanged = 1,
		/// <summary>
		/// Every translation key is the fixed prefix
		/// "Plugins.Integration.BeltaNo.EventSubTypeCodes." followed by the member name. If a
		/// member is renamed, its Description string must stay the same, or the resource entry must
		/// be renamed too; otherwise the lookup no longer finds a translation. Keep spellings as
		/// they stand in both places, because the key and the resources must match character for
		/// character.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DriverMethodCall")]
		DriverMethodCall = 2,
		/// <summary>
		/// The controller codes from 3 to 11 mostly come as a state and its return to normal, such
		/// as tamper alarm at 3 and tamper norm at 4. Each is a separate value, so a test for one
		/// never matches the other.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerTamperAlarm")]
		ControllerTamperAlarm = 3,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerTamperNorm")]
		ControllerTamperNorm = 4,
		/// <summary>
		/// ControllerPowerNorm (5) and ControllerPowerBackup (6) are adjacent but distinct codes;
		/// code that treats power events as a group has to list both explicitly.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerPowerNorm")]
		ControllerPowerNorm = 5,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerPowerBackup")]
		ControllerPowerBackup = 6,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerAccumulatorNorm")]
		ControllerAccumulatorNorm = 7,
		/// <summary>
		/// ControllerAccumulatorNorm (7) and ControllerAccumulatorDischarged (8) follow the same
		/// state-and-return pattern as the tamper and power codes just above.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerAccumulatorDischarged")]
		ControllerAccumulatorDischarged = 8,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerPowerChannelShortCircuit")]
		ControllerPowerChannelShortCircuit = 9,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerPowerChannelEndShortCircuit")]
		ControllerPowerChannelEndShortCircuit = 10,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerHardwareFailure")]
		ControllerHardwareFailure = 11,
		/// <summary>
		/// Names beginning with AccessPoint start here at 12 and run unbroken to 49. More of them
		/// appear at 54 to 57, 61 to 76 and 199 to 200, so a range test such as value &gt;= 12
		/// &amp;&amp; value &lt;= 49 misses some AccessPoint members.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointAlarm")]
		AccessPointAlarm = 12,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointBroken")]
		AccessPointBroken = 13,
		/// <summary>
		/// Several members have a ByKey counterpart at a higher number: 14 with 61, 15 with 62, 16
		/// with 63, 17 with 64, and 20 with 65. The gap is 47 for the first four but 45 for the
		/// last, so no single offset maps a member to its ByKey form.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointArmedGuard")]
		AccessPointArmedGuard = 14,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDisarmedGuard")]
		AccessPointDisarmedGuard = 15,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointBlocked")]
		AccessPointBlocked = 16,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointUnblocked")]
		AccessPointUnblocked = 17,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointArmGuardDeniedAccess")]
		AccessPointArmGuardDeniedAccess = 18,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointBlockDeniedAccess")]
		AccessPointBlockDeniedAccess = 19,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointArmGuardDeniedSensor")]
		AccessPointArmGuardDeniedSensor = 20,
		/// <summary>
		/// AccessPointEmergencyOpened (21), AccessPointEmergencyEnd (22) and
		/// AccessPointEmergencyEndDeniedButton (23) are three separate codes. A handler that pairs
		/// the start with the end must choose 22 or 23 explicitly.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEmergencyOpened")]
		AccessPointEmergencyOpened = 21,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEmergencyEnd")]
		AccessPointEmergencyEnd = 22,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEmergencyEndDeniedButton")]
		AccessPointEmergencyEndDeniedButton = 23,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointPassDenied")]
		AccessPointPassDenied = 24,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointKeyQuery")]
		AccessPointKeyQuery = 25,
		/// <summary>
		/// Entry (26), Exit (27), ExitByCardReceiver (28) and PassUnknown (29) form a group of
		/// four. The group repeats with FirstPerson at 30 to 33 and SecondPerson at 34 to 37, each
		/// shifted by 4. The GateCar members at 81 to 84, 88 to 91 and 92 to 95 repeat the same
		/// four names in the same order.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEntry")]
		AccessPointEntry = 26,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointExit")]
		AccessPointExit = 27,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointExitByCardReceiver")]
		AccessPointExitByCardReceiver = 28,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointPassUnknown")]
		AccessPointPassUnknown = 29,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointFirstPersonEntry")]
		AccessPointFirstPersonEntry = 30,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointFirstPersonExit")]
		AccessPointFirstPersonExit = 31,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointFirstPersonExitByCardReceiver")]
		AccessPointFirstPersonExitByCardReceiver = 32,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointFirstPersonPassUnknown")]
		AccessPointFirstPersonPassUnknown = 33,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSecondPersonEntry")]
		AccessPointSecondPersonEntry = 34,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSecondPersonExit")]
		AccessPointSecondPersonExit = 35,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSecondPersonExitByCardReceiver")]
		AccessPointSecondPersonExitByCardReceiver = 36,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSecondPersonPassUnknown")]
		AccessPointSecondPersonPassUnknown = 37,
		/// <summary>
		/// AccessPointPassRefused (38) is its own code, apart from AccessPointPassDenied (24) and
		/// AccessPointNotReceivedPermissionToPass (43), and each of the three has its own
		/// translation key.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointPassRefused")]
		AccessPointPassRefused = 38,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEnteredPinUnderCompulsion")]
		AccessPointEnteredPinUnderCompulsion = 39,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLeftOpened")]
		AccessPointDoorLeftOpened = 40,
		/// <summary>
		/// AccessPointDoorLongOpened (41) and AccessPointDoorLongOpenedEnd (42) pair up again in
		/// the ByKey forms at 70 and 71. The gap is 29 for both, which differs from the gaps of the
		/// other ByKey pairs.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLongOpened")]
		AccessPointDoorLongOpened = 41,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLongOpenedEnd")]
		AccessPointDoorLongOpenedEnd = 42,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointNotReceivedPermissionToPass")]
		AccessPointNotReceivedPermissionToPass = 43,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointButtonPressed")]
		AccessPointButtonPressed = 44,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointOnGuardDelayStarted")]
		AccessPointOnGuardDelayStarted = 45,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSirenOn")]
		AccessPointSirenOn = 46,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointSirenOff")]
		AccessPointSirenOff = 47,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointCardReaderTamperAlert")]
		AccessPointCardReaderTamperAlert = 48,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointCardReaderTamperNorm")]
		AccessPointCardReaderTamperNorm = 49,
		/// <summary>
		/// DriverActivated (50) and DriverDeactivated (51) share the Driver name start with
		/// DriverMethodCall (2) but are not numbered next to it. Grouping by number and grouping by
		/// name therefore give different sets.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DriverActivated")]
		DriverActivated = 50,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DriverDeactivated")]
		DriverDeactivated = 51,
		/// <summary>
		/// A worked case: casting 52 to this type and calling ToString gives "DeviceOnline". The
		/// DescriptionAttribute on that field holds the key that ends in DeviceOnline, and 53
		/// resolves the same way to DeviceOffline.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceOnline")]
		DeviceOnline = 52,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceOffline")]
		DeviceOffline = 53,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointCardReaderContainerFull")]
		AccessPointCardReaderContainerFull = 54,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEndBroken")]
		AccessPointEndBroken = 55,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointAlarmDelayStarted")]
		AccessPointAlarmDelayStarted = 56,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorClosed")]
		AccessPointDoorClosed = 57,
		/// <summary>
		/// The Converter codes form one contiguous block from 58 to 60, two failure states followed
		/// by ConverterOk.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ConverterNotFound")]
		ConverterNotFound = 58,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ConverterNoDevicesOnCanBus")]
		ConverterNoDevicesOnCanBus = 59,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ConverterOk")]
		ConverterOk = 60,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointArmedGuardByKey")]
		AccessPointArmedGuardByKey = 61,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDisarmedGuardByKey")]
		AccessPointDisarmedGuardByKey = 62,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointBlockedByKey")]
		AccessPointBlockedByKey = 63,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointUnblockedByKey")]
		AccessPointUnblockedByKey = 64,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointArmGuardDeniedSensorByKey")]
		AccessPointArmGuardDeniedSensorByKey = 65,
		/// <summary>
		/// AccessPointEntryByKey (66), AccessPointExitByKey (67) and AccessPointPassUnknownByKey
		/// (68) mirror 26, 27 and 29. ExitByCardReceiver (28) has no ByKey form here, so a lookup
		/// from a plain code to its ByKey code has no entry for 28.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEntryByKey")]
		AccessPointEntryByKey = 66,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointExitByKey")]
		AccessPointExitByKey = 67,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointPassUnknownByKey")]
		AccessPointPassUnknownByKey = 68,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointPassRefusedByKey")]
		AccessPointPassRefusedByKey = 69,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLongOpenedByKey")]
		AccessPointDoorLongOpenedByKey = 70,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLongOpenedEndByKey")]
		AccessPointDoorLongOpenedEndByKey = 71,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointOnGuardDelayStartedByKey")]
		AccessPointOnGuardDelayStartedByKey = 72,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorLeftOpenedByKey")]
		AccessPointDoorLeftOpenedByKey = 73,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointDoorClosedByKey")]
		AccessPointDoorClosedByKey = 74,
		/// <summary>
		/// AccessPointKeyAppliedEntry (75) and AccessPointKeyAppliedExit (76) are matched by
		/// GateCarKeyAppliedEntry (78) and GateCarKeyAppliedExit (79). The key-query codes are 25
		/// for an access point and 80 for a gate.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointKeyAppliedEntry")]
		AccessPointKeyAppliedEntry = 75,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointKeyAppliedExit")]
		AccessPointKeyAppliedExit = 76,
		/// <summary>
		/// The GateCar names fill 77 to 98 without a break, so for these members a range test from
		/// 77 to 98 matches exactly the GateCar codes.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarPassDenied")]
		GateCarPassDenied = 77,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarKeyAppliedEntry")]
		GateCarKeyAppliedEntry = 78,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarKeyAppliedExit")]
		GateCarKeyAppliedExit = 79,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarKeyQuery")]
		GateCarKeyQuery = 80,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarEntry")]
		GateCarEntry = 81,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarExit")]
		GateCarExit = 82,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarExitByCardReceiver")]
		GateCarExitByCardReceiver = 83,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarPassUnknown")]
		GateCarPassUnknown = 84,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarEntryByKey")]
		GateCarEntryByKey = 85,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarExitByKey")]
		GateCarExitByKey = 86,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarPassUnknownByKey")]
		GateCarPassUnknownByKey = 87,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarFirstPersonEntry")]
		GateCarFirstPersonEntry = 88,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarFirstPersonExit")]
		GateCarFirstPersonExit = 89,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarFirstPersonExitByCardReceiver")]
		GateCarFirstPersonExitByCardReceiver = 90,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarFirstPersonPassUnknown")]
		GateCarFirstPersonPassUnknown = 91,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarSecondPersonEntry")]
		GateCarSecondPersonEntry = 92,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarSecondPersonExit")]
		GateCarSecondPersonExit = 93,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarSecondPersonExitByCardReceiver")]
		GateCarSecondPersonExitByCardReceiver = 94,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarSecondPersonPassUnknown")]
		GateCarSecondPersonPassUnknown = 95,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarPassRefused")]
		GateCarPassRefused = 96,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarPassRefusedByKey")]
		GateCarPassRefusedByKey = 97,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.GateCarArrived")]
		GateCarArrived = 98,
		/// <summary>
		/// From Fire (99) onward the names carry no AccessPoint or GateCar start, except
		/// AccessPointEmegancyExitButton and AccessPointEmegancyExitButtonEnd at 199 and 200.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.Fire")]
		Fire = 99,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AttentionFireWarning")]
		AttentionFireWarning = 100,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.FireEquipmentFault")]
		FireEquipmentFault = 101,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.PenetrationAlarm")]
		PenetrationAlarm = 102,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainBreak")]
		TrainBreak = 103,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ElecticNetworkCrash")]
		ElecticNetworkCrash = 104,
		/// <summary>
		/// Enum.Parse and Enum.TryParse match member names case-sensitively unless ignoreCase is
		/// true. Text must match the names exactly as written here, and the ElectricNetworkRestored
		/// name at 105 is spelled differently from the name at 104.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ElectricNetworkRestored")]
		ElectricNetworkRestored = 105,
		/// <summary>
		/// TemperatureIncrease (106) and NormalTemperature (107) are adjacent, but LowTemperature
		/// sits far away at 181, so the temperature states do not form one number range.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TemperatureIncrease")]
		TemperatureIncrease = 106,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.NormalTemperature")]
		NormalTemperature = 107,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.InputAlarm")]
		InputAlarm = 108,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputShortCurcuit")]
		OutputShortCurcuit = 109,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputBreak")]
		OutputBreak = 110,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputOff")]
		OutputOff = 111,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputOn")]
		OutputOn = 112,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputRestoration")]
		OutputRestoration = 113,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OutputStateChanged")]
		OutputStateChanged = 114,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceCaseOpened")]
		DeviceCaseOpened = 115,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceCaseClosed")]
		DeviceCaseClosed = 116,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.VoiceNotificationOn")]
		VoiceNotificationOn = 117,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.VoiceNotificationOff")]
		VoiceNotificationOff = 118,
		/// <summary>
		/// The valve codes from 119 to 122 are four separate states; ValveFault (120) and
		/// ValveError (121) are distinct values with distinct keys.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ValveReady")]
		ValveReady = 119,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ValveFault")]
		ValveFault = 120,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ValveError")]
		ValveError = 121,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ValveRestoration")]
		ValveRestoration = 122,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainParametersError")]
		TrainParametersError = 123,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainOff")]
		TrainOff = 124,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainOn")]
		TrainOn = 125,
		/// <summary>
		/// The digits in DPLS1 and DPLS2 are part of the names, not the values. NotConnected is 126
		/// and 127, and ConnectionRestored is 128 and 129, each one higher for the second.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLS1NotConnected")]
		DPLS1NotConnected = 126,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLS2NotConnected")]
		DPLS2NotConnected = 127,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLS1ConnectionRestored")]
		DPLS1ConnectionRestored = 128,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLS2ConnectionRestored")]
		DPLS2ConnectionRestored = 129,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLSShortCircuit")]
		DPLSShortCircuit = 130,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLSCrash")]
		DPLSCrash = 131,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainShortCircuit")]
		TrainShortCircuit = 132,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.SensorTriggered")]
		SensorTriggered = 133,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.SDUTriggered")]
		SDUTriggered = 134,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.SDUFault")]
		SDUFault = 135,
		/// <summary>
		/// ConnectionLost (136) and ConnectionRestored (137) are a separate pair from RS485Off and
		/// RS485Restored (166 and 167) and from NoCommunicationModule (206) and
		/// CommunicationModuleRestored (204). In the last pair the restored code is the lower
		/// number.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ConnectionLost")]
		ConnectionLost = 136,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ConnectionRestored")]
		ConnectionRestored = 137,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.PumpOn")]
		PumpOn = 138,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.PumpOff")]
		PumpOff = 139,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.StartCircuitOperation")]
		StartCircuitOperation = 140,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.FaultFireFighting")]
		FaultFireFighting = 141,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AutomaticStartDelay")]
		AutomaticStartDelay = 142,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.Extinguishing")]
		Extinguishing = 143,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.EmergencyASPTStart")]
		EmergencyASPTStart = 144,
		/// <summary>
		/// StartAUP (145), BlockStartAUP (146) and StopAUP (149) are not contiguous, because
		/// AutomaticOn (147) and AutomaticOff (148) lie between them.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.StartAUP")]
		StartAUP = 145,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.BlockStartAUP")]
		BlockStartAUP = 146,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AutomaticOn")]
		AutomaticOn = 147,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AutomaticOff")]
		AutomaticOff = 148,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.StopAUP")]
		StopAUP = 149,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AutomaticTestError")]
		AutomaticTestError = 150,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ManualTest")]
		ManualTest = 151,
		/// <summary>
		/// PowerCrash (152) returns to normal as PowerRestoration (160), not as ControllerPowerNorm
		/// (5). The two power families use unrelated codes.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.PowerCrash")]
		PowerCrash = 152,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AKBTestError")]
		AKBTestError = 153,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AKBDischarged")]
		AKBDischarged = 154,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.BatteryFault")]
		BatteryFault = 155,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPChargerFault")]
		RIPChargerFault = 156,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPOverload")]
		RIPOverload = 157,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPNotOverload")]
		RIPNotOverload = 158,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPChargerRestoration")]
		RIPChargerRestoration = 159,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.PowerRestoration")]
		PowerRestoration = 160,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.BatteryRestoration")]
		BatteryRestoration = 161,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPOff")]
		RIPOff = 162,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RIPOn")]
		RIPOn = 163,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DeviceRestart")]
		DeviceRestart = 164,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.NeedMaintenance")]
		NeedMaintenance = 165,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RS485Off")]
		RS485Off = 166,
		/// <summary>
		/// RS485Off (166) and RS485Restored (167) follow the usual order, with the failure at the
		/// lower number and the return one higher.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.RS485Restored")]
		RS485Restored = 167,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainDisturbance")]
		TrainDisturbance = 168,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainRestoration")]
		TrainRestoration = 169,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.StopTrainAlarm")]
		StopTrainAlarm = 170,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainDisarmed")]
		TrainDisarmed = 171,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ThermometerRestoration")]
		ThermometerRestoration = 172,
		/// <summary>
		/// The water-level codes from 173 to 177 mix alarm and non-alarm forms, with increase,
		/// normal and decrease each given their own value.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AlarmWaterLevelIncrease")]
		AlarmWaterLevelIncrease = 173,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AlarmWaterLevelDecrease")]
		AlarmWaterLevelDecrease = 174,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.WaterLevelIncrease")]
		WaterLevelIncrease = 175,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.NormalWaterLevel")]
		NormalWaterLevel = 176,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.WaterLevelDecrease")]
		WaterLevelDecrease = 177,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.SilentAlarm")]
		SilentAlarm = 178,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DPLSRestoration")]
		DPLSRestoration = 179,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.FireEquipmentNormRestoration")]
		FireEquipmentNormRestoration = 180,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.LowTemperature")]
		LowTemperature = 181,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.UnknownDevice")]
		UnknownDevice = 182,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControlRestoration")]
		ControlRestoration = 183,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainOnDelay")]
		TrainOnDelay = 184,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TrainArmed")]
		TrainArmed = 185,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.Identification")]
		Identification = 186,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TechTrainRestoration")]
		TechTrainRestoration = 187,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TechTrainDisturbance")]
		TechTrainDisturbance = 188,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ThermometerFault")]
		ThermometerFault = 189,
		/// <summary>
		/// TechTrainDisturbance2 (190) is a separate member from TechTrainDisturbance (188), with
		/// its own key ending in 2. The two are not aliases, and ToString never returns one for the
		/// other's value.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TechTrainDisturbance2")]
		TechTrainDisturbance2 = 190,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.FailedTrainOn")]
		FailedTrainOn = 191,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.InnerZoneRestored")]
		InnerZoneRestored = 192,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DepartmentArmed")]
		DepartmentArmed = 193,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DepartmentDisarmed")]
		DepartmentDisarmed = 194,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OrionRelayOn")]
		OrionRelayOn = 195,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.OrionRelayOff")]
		OrionRelayOff = 196,
		/// <summary>
		/// ControllerReload (197) is the last member before 198, which has no member. For 198,
		/// Enum.IsDefined returns false and ToString returns "198", so a reflection lookup finds no
		/// field named "198" and no DescriptionAttribute. Giving 198 a member would not move any
		/// other code.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ControllerReload")]
		ControllerReload = 197,
		/// <summary>
		/// Because 198 has no member, codes are not dense. An array indexed directly by code needs
		/// length 218 to reach 217 and leaves slots 0 and 198 without a member.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEmegancyExitButton")]
		AccessPointEmegancyExitButton = 199,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.AccessPointEmegancyExitButtonEnd")]
		AccessPointEmegancyExitButtonEnd = 200,
		/// <summary>
		/// DoorOpenDenied (201) and DoorOpen (202) carry no AccessPoint start and are separate
		/// codes from AccessPointDoorClosed (57) and the door-open codes at 40 and 41.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DoorOpenDenied")]
		DoorOpenDenied = 201,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DoorOpen")]
		DoorOpen = 202,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.InvalidDoorNumber")]
		InvalidDoorNumber = 203,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.CommunicationModuleRestored")]
		CommunicationModuleRestored = 204,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.NewModule")]
		NewModule = 205,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.NoCommunicationModule")]
		NoCommunicationModule = 206,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ImpossibleKeyOperation")]
		ImpossibleKeyOperation = 207,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ImpossibleOpenDoor")]
		ImpossibleOpenDoor = 208,
		/// <summary>
		/// BreathalyzerCheckSuccessful (209) begins a block that runs to 213. The others in the
		/// block, VerificationTimeExpired through CardAuthorizationError, are each a separate
		/// denial or error code.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.BreathalyzerCheckSuccessful")]
		BreathalyzerCheckSuccessful = 209,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.VerificationTimeExpired")]
		VerificationTimeExpired = 210,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.TimeIntervalProhibition")]
		TimeIntervalProhibition = 211,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DataAuthenticationError")]
		DataAuthenticationError = 212,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.CardAuthorizationError")]
		CardAuthorizationError = 213,
		/// <summary>
		/// EnabledOperatorControl (214) and DisabledOperatorControl (215) are a plain on and off
		/// pair, one number apart.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.EnabledOperatorControl")]
		EnabledOperatorControl = 214,
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.DisabledOperatorControl")]
		DisabledOperatorControl = 215,
		/// <summary>
		/// ReaderTamperAlert (216) and ReaderTamperNorm (217) are different codes from
		/// AccessPointCardReaderTamperAlert (48) and AccessPointCardReaderTamperNorm (49). Each has
		/// its own key.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ReaderTamperAlert")]
		ReaderTamperAlert = 216,
		/// <summary>
		/// This last member has no trailing comma, so a member added after it needs a comma here
		/// first. At 217 it is the highest value, so any int above 217 converts without error but
		/// names no member.
		/// </summary>
		[Description("Plugins.Integration.BeltaNo.EventSubTypeCodes.ReaderTamperNorm")]
		ReaderTamperNorm = 217
	}
}
