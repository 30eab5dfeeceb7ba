/*
 * Returns translated display text for RusGuard event subtype codes through read-only static string
 * properties, reached by the path Plugins.Integration.RusGuard.EventSubTypeCodes. Each getter
 * passes one fixed dotted key to LocalizationManager.Instance.Translate and hands back whatever
 * comes out. The text therefore goes from the caller's choice of property, through a literal key,
 * into the shared localization singleton and back. The key prefix repeats the class nesting, and
 * each key ends with the name of the property that passes it. The classes hold no fields, so every
 * read calls Translate again, and the getters can be called in any order.
 */
namespace Localization.Strings
{
	public static partial class Plugins
	{
		public static partial class Integration
		{
			public static partial class RusGuard
			{
				public static partial class EventSubTypeCodes
				{
					/// <summary>
					/// The key is a complete verbatim literal, so no string is assembled at run
					/// time. The @ prefix has no effect on these keys because they contain no
					/// backslashes or quotes. Translate's result is returned with no fallback,
					/// trimming or null check in this member, so what happens for a key with no
					/// entry is decided inside LocalizationManager alone.
					/// </summary>
					public static string AccessPointDoorLongOpened { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLongOpened"); } }
					/// <summary>
					/// This is a separate lookup from the property above under its own key with the
					/// End suffix. The two calls don't depend on each other, so text supplied for
					/// one key is not reused for the other.
					/// </summary>
					public static string AccessPointDoorLongOpenedEnd { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLongOpenedEnd"); } }
					public static string AccessPointNotReceivedPermissionToPass { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointNotReceivedPermissionToPass"); } }
					/// <summary>
					/// Each property is independent of its neighbours, so adding, removing or
					/// reordering lines changes no other lookup. Only the literal inside a getter
					/// decides which entry is requested.
					/// </summary>
					public static string AccessPointButtonPressed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointButtonPressed"); } }
					public static string AccessPointOnGuardDelayStarted { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointOnGuardDelayStarted"); } }
					/// <summary>
					/// On and Off are two properties with two keys, not one property with a flag. A
					/// caller picks between them by the state it wants to show, and each text comes
					/// from its own entry.
					/// </summary>
					public static string AccessPointSirenOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSirenOn"); } }
					public static string AccessPointSirenOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointSirenOff"); } }
					/// <summary>
					/// The Alert and Norm endings are separate entries as well, so the two texts
					/// can be worded apart. Dropping one property leaves the other's lookup
					/// unchanged.
					/// </summary>
					public static string AccessPointCardReaderTamperAlert { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointCardReaderTamperAlert"); } }
					public static string AccessPointCardReaderTamperNorm { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointCardReaderTamperNorm"); } }
					/// <summary>
					/// The prefix in a property name is not a separate key segment. DriverActivated
					/// and AccessPointDoorClosed both sit directly under EventSubTypeCodes, so
					/// grouping by prefix exists only in the names and not in the key hierarchy.
					/// </summary>
					public static string DriverActivated { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DriverActivated"); } }
					public static string DriverDeactivated { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DriverDeactivated"); } }
					public static string DeviceOnline { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceOnline"); } }
					public static string DeviceOffline { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceOffline"); } }
					/// <summary>
					/// ContainerFull and EndBroken follow the same rule as the rest: a get-only
					/// property whose literal ends with the property's own name. Changing the name
					/// alone leaves the literal, and so the requested entry, as it was.
					/// </summary>
					public static string AccessPointCardReaderContainerFull { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointCardReaderContainerFull"); } }
					public static string AccessPointEndBroken { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEndBroken"); } }
					public static string AccessPointAlarmDelayStarted { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointAlarmDelayStarted"); } }
					public static string AccessPointDoorClosed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorClosed"); } }
					/// <summary>
					/// The Converter properties use the same key prefix as the AccessPoint ones.
					/// The word Converter in the name has no separate level in the key, so nothing
					/// in the lookup sets these three apart from their neighbours.
					/// </summary>
					public static string ConverterNotFound { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ConverterNotFound"); } }
					public static string ConverterNoDevicesOnCanBus { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ConverterNoDevicesOnCanBus"); } }
					public static string ConverterOk { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ConverterOk"); } }
					/// <summary>
					/// From here the ByKey properties repeat several earlier names with a ByKey
					/// suffix, for example AccessPointDoorLongOpenedByKey beside
					/// AccessPointDoorLongOpened. Each suffixed form has its own key, so the two
					/// texts come from different entries and can differ.
					/// </summary>
					public static string AccessPointArmedGuardByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointArmedGuardByKey"); } }
					public static string AccessPointDisarmedGuardByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDisarmedGuardByKey"); } }
					public static string AccessPointBlockedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointBlockedByKey"); } }
					public static string AccessPointUnblockedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointUnblockedByKey"); } }
					public static string AccessPointArmGuardDeniedSensorByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointArmGuardDeniedSensorByKey"); } }
					public static string AccessPointEntryByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointEntryByKey"); } }
					public static string AccessPointExitByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointExitByKey"); } }
					public static string AccessPointPassUnknownByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointPassUnknownByKey"); } }
					public static string AccessPointPassRefusedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointPassRefusedByKey"); } }
					/// <summary>
					/// The ByKey forms of DoorLongOpened and DoorLongOpenedEnd have no link to the
					/// plain forms near the top. Editing one literal changes only that one lookup.
					/// </summary>
					public static string AccessPointDoorLongOpenedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLongOpenedByKey"); } }
					public static string AccessPointDoorLongOpenedEndByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLongOpenedEndByKey"); } }
					public static string AccessPointOnGuardDelayStartedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointOnGuardDelayStartedByKey"); } }
					/// <summary>
					/// DoorLeftOpenedByKey has no plain counterpart among these properties, so a
					/// caller can't drop the suffix to reach another entry. It is looked up only
					/// under its own key.
					/// </summary>
					public static string AccessPointDoorLeftOpenedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorLeftOpenedByKey"); } }
					public static string AccessPointDoorClosedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointDoorClosedByKey"); } }
					/// <summary>
					/// KeyAppliedEntry and KeyAppliedExit differ only in the final word of the name
					/// and the key. Each direction needs its own property and its own entry.
					/// </summary>
					public static string AccessPointKeyAppliedEntry { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointKeyAppliedEntry"); } }
					public static string AccessPointKeyAppliedExit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AccessPointKeyAppliedExit"); } }
					/// <summary>
					/// The GateCar properties follow the same single-segment scheme.
					/// GateCarPassDenied is a different key from GateCarPassRefused further down,
					/// even though both names end in a kind of denial.
					/// </summary>
					public static string GateCarPassDenied { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarPassDenied"); } }
					public static string GateCarKeyAppliedEntry { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarKeyAppliedEntry"); } }
					public static string GateCarKeyAppliedExit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarKeyAppliedExit"); } }
					public static string GateCarKeyQuery { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarKeyQuery"); } }
					/// <summary>
					/// GateCarEntry and GateCarEntryByKey are separate lookups, as with the
					/// AccessPoint ByKey pairs. The suffix is part of both the name and the key.
					/// </summary>
					public static string GateCarEntry { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarEntry"); } }
					public static string GateCarExit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarExit"); } }
					public static string GateCarExitByCardReceiver { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarExitByCardReceiver"); } }
					public static string GateCarPassUnknown { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarPassUnknown"); } }
					public static string GateCarEntryByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarEntryByKey"); } }
					public static string GateCarExitByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarExitByKey"); } }
					public static string GateCarPassUnknownByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarPassUnknownByKey"); } }
					/// <summary>
					/// The FirstPerson and SecondPerson sets have four properties each, with the
					/// same endings: Entry, Exit, ExitByCardReceiver and PassUnknown. They differ
					/// only in that one word of the name and the key. The sets match only because
					/// they were written that way; nothing in the code ties them together.
					/// </summary>
					public static string GateCarFirstPersonEntry { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarFirstPersonEntry"); } }
					public static string GateCarFirstPersonExit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarFirstPersonExit"); } }
					public static string GateCarFirstPersonExitByCardReceiver { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarFirstPersonExitByCardReceiver"); } }
					public static string GateCarFirstPersonPassUnknown { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarFirstPersonPassUnknown"); } }
					public static string GateCarSecondPersonEntry { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarSecondPersonEntry"); } }
					public static string GateCarSecondPersonExit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarSecondPersonExit"); } }
					public static string GateCarSecondPersonExitByCardReceiver { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarSecondPersonExitByCardReceiver"); } }
					public static string GateCarSecondPersonPassUnknown { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarSecondPersonPassUnknown"); } }
					/// <summary>
					/// GateCarPassRefused and GateCarPassRefusedByKey complete the GateCar refusal
					/// pair. Like the other ByKey forms, the suffixed key is looked up on its own.
					/// </summary>
					public static string GateCarPassRefused { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarPassRefused"); } }
					public static string GateCarPassRefusedByKey { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarPassRefusedByKey"); } }
					/// <summary>
					/// GateCarArrived ends the GateCar names. Every GateCar property still sits
					/// directly under EventSubTypeCodes, not in a nested class.
					/// </summary>
					public static string GateCarArrived { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.GateCarArrived"); } }
					/// <summary>
					/// From here the names no longer start with AccessPoint or GateCar, but the
					/// pattern stays the same: a literal key under the shared prefix, returned
					/// through Translate with nothing added.
					/// </summary>
					public static string Fire { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.Fire"); } }
					public static string AttentionFireWarning { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AttentionFireWarning"); } }
					public static string FireEquipmentFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.FireEquipmentFault"); } }
					public static string PenetrationAlarm { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.PenetrationAlarm"); } }
					public static string TrainBreak { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainBreak"); } }
					/// <summary>
					/// Crash and Restored pairs are looked up separately. The property name and the
					/// key literal are spelled the same letter for letter, so editing either one
					/// alone makes them diverge. Callers bind to the name, while the lookup uses
					/// the literal.
					/// </summary>
					public static string ElecticNetworkCrash { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ElecticNetworkCrash"); } }
					public static string ElectricNetworkRestored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ElectricNetworkRestored"); } }
					public static string TemperatureIncrease { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TemperatureIncrease"); } }
					public static string NormalTemperature { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.NormalTemperature"); } }
					/// <summary>
					/// The Output properties (ShortCurcuit, Break, Off, On, Restoration,
					/// StateChanged) are six independent keys. None of them is derived from
					/// another, so adding a state means adding a property with its own literal.
					/// </summary>
					public static string InputAlarm { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.InputAlarm"); } }
					public static string OutputShortCurcuit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputShortCurcuit"); } }
					public static string OutputBreak { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputBreak"); } }
					public static string OutputOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputOff"); } }
					public static string OutputOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputOn"); } }
					public static string OutputRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputRestoration"); } }
					public static string OutputStateChanged { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.OutputStateChanged"); } }
					/// <summary>
					/// DeviceCaseOpened and DeviceCaseClosed are separate entries, read the same
					/// way as the other open and closed pairs.
					/// </summary>
					public static string DeviceCaseOpened { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceCaseOpened"); } }
					public static string DeviceCaseClosed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceCaseClosed"); } }
					public static string VoiceNotificationOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.VoiceNotificationOn"); } }
					public static string VoiceNotificationOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.VoiceNotificationOff"); } }
					/// <summary>
					/// The four Valve properties are parallel only by naming. Each getter is
					/// independent and passes only its own literal.
					/// </summary>
					public static string ValveReady { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ValveReady"); } }
					public static string ValveFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ValveFault"); } }
					public static string ValveError { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ValveError"); } }
					public static string ValveRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ValveRestoration"); } }
					/// <summary>
					/// The Train properties in this stretch (ParametersError, Off, On) keep the
					/// same shape as the rest. Their keys end with the property's own name.
					/// </summary>
					public static string TrainParametersError { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainParametersError"); } }
					public static string TrainOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainOff"); } }
					public static string TrainOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainOn"); } }
					/// <summary>
					/// The digits are part of both the name and the key, so DPLS1NotConnected and
					/// DPLS2NotConnected are two separate lookups rather than one text with a
					/// number filled in. Translate gets no argument besides the key, so any number
					/// in the shown text comes from the translated entry itself.
					/// </summary>
					public static string DPLS1NotConnected { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLS1NotConnected"); } }
					public static string DPLS2NotConnected { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLS2NotConnected"); } }
					public static string DPLS1ConnectionRestored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLS1ConnectionRestored"); } }
					public static string DPLS2ConnectionRestored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLS2ConnectionRestored"); } }
					public static string DPLSShortCircuit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLSShortCircuit"); } }
					public static string DPLSCrash { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLSCrash"); } }
					public static string TrainShortCircuit { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainShortCircuit"); } }
					/// <summary>
					/// SensorTriggered, SDUTriggered and SDUFault each pass one literal. SDU is
					/// kept exactly as written in both the name and the key.
					/// </summary>
					public static string SensorTriggered { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.SensorTriggered"); } }
					public static string SDUTriggered { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.SDUTriggered"); } }
					public static string SDUFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.SDUFault"); } }
					/// <summary>
					/// ConnectionLost and ConnectionRestored differ from DeviceOnline and
					/// DeviceOffline near the top. They are different keys, so their texts are
					/// supplied separately.
					/// </summary>
					public static string ConnectionLost { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ConnectionLost"); } }
					public static string ConnectionRestored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ConnectionRestored"); } }
					/// <summary>
					/// PumpOn and PumpOff open a run of properties whose names mix words and
					/// upper-case abbreviations such as AUP and ASPT. The abbreviations appear
					/// unchanged in the keys, so the lookup matches on the exact characters.
					/// </summary>
					public static string PumpOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.PumpOn"); } }
					public static string PumpOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.PumpOff"); } }
					public static string StartCircuitOperation { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.StartCircuitOperation"); } }
					public static string FaultFireFighting { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.FaultFireFighting"); } }
					public static string AutomaticStartDelay { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AutomaticStartDelay"); } }
					public static string Extinguishing { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.Extinguishing"); } }
					public static string EmergencyASPTStart { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.EmergencyASPTStart"); } }
					public static string StartAUP { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.StartAUP"); } }
					public static string BlockStartAUP { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.BlockStartAUP"); } }
					/// <summary>
					/// AutomaticOn and AutomaticOff are separate entries from StartAUP and StopAUP.
					/// The lookups share nothing but the prefix.
					/// </summary>
					public static string AutomaticOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AutomaticOn"); } }
					public static string AutomaticOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AutomaticOff"); } }
					public static string StopAUP { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.StopAUP"); } }
					public static string AutomaticTestError { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AutomaticTestError"); } }
					public static string ManualTest { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ManualTest"); } }
					/// <summary>
					/// PowerCrash and PowerRestoration sit apart in the list, but order has no
					/// effect. Each getter resolves its own key whatever its position.
					/// </summary>
					public static string PowerCrash { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.PowerCrash"); } }
					public static string AKBTestError { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AKBTestError"); } }
					public static string AKBDischarged { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AKBDischarged"); } }
					public static string BatteryFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.BatteryFault"); } }
					/// <summary>
					/// The RIP properties (ChargerFault, Overload, NotOverload, ChargerRestoration,
					/// Off, On) are six distinct keys. RIPNotOverload is its own entry, not an
					/// inverted form of RIPOverload.
					/// </summary>
					public static string RIPChargerFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPChargerFault"); } }
					public static string RIPOverload { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPOverload"); } }
					public static string RIPNotOverload { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPNotOverload"); } }
					public static string RIPChargerRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPChargerRestoration"); } }
					public static string PowerRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.PowerRestoration"); } }
					public static string BatteryRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.BatteryRestoration"); } }
					public static string RIPOff { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPOff"); } }
					public static string RIPOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RIPOn"); } }
					public static string DeviceRestart { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DeviceRestart"); } }
					public static string NeedMaintenance { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.NeedMaintenance"); } }
					/// <summary>
					/// RS485Off and RS485Restored carry the digits in both the name and the key,
					/// the same way as DPLS1 and DPLS2.
					/// </summary>
					public static string RS485Off { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RS485Off"); } }
					public static string RS485Restored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.RS485Restored"); } }
					/// <summary>
					/// This run of Train names (Disturbance, Restoration, StopTrainAlarm, Disarmed)
					/// is independent of the earlier TrainOff and TrainOn. Each is a separate
					/// lookup.
					/// </summary>
					public static string TrainDisturbance { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainDisturbance"); } }
					public static string TrainRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainRestoration"); } }
					public static string StopTrainAlarm { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.StopTrainAlarm"); } }
					public static string TrainDisarmed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainDisarmed"); } }
					public static string ThermometerRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ThermometerRestoration"); } }
					/// <summary>
					/// The water level properties are five separate keys, split between
					/// Alarm-prefixed and plain forms. AlarmWaterLevelIncrease and
					/// WaterLevelIncrease ask for different entries.
					/// </summary>
					public static string AlarmWaterLevelIncrease { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AlarmWaterLevelIncrease"); } }
					public static string AlarmWaterLevelDecrease { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.AlarmWaterLevelDecrease"); } }
					public static string WaterLevelIncrease { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.WaterLevelIncrease"); } }
					public static string NormalWaterLevel { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.NormalWaterLevel"); } }
					public static string WaterLevelDecrease { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.WaterLevelDecrease"); } }
					public static string SilentAlarm { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.SilentAlarm"); } }
					/// <summary>
					/// DPLSRestoration and FireEquipmentNormRestoration return text through the
					/// same single Translate call as every other getter in this class. Nothing is
					/// combined with the earlier DPLS or FireEquipment lookups.
					/// </summary>
					public static string DPLSRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DPLSRestoration"); } }
					public static string FireEquipmentNormRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.FireEquipmentNormRestoration"); } }
					public static string LowTemperature { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.LowTemperature"); } }
					public static string UnknownDevice { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.UnknownDevice"); } }
					public static string ControlRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ControlRestoration"); } }
					public static string TrainOnDelay { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainOnDelay"); } }
					public static string TrainArmed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TrainArmed"); } }
					/// <summary>
					/// Identification is a single-word key under the shared prefix. Like the rest,
					/// it returns Translate's result unchanged.
					/// </summary>
					public static string Identification { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.Identification"); } }
					public static string TechTrainRestoration { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TechTrainRestoration"); } }
					public static string TechTrainDisturbance { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TechTrainDisturbance"); } }
					public static string ThermometerFault { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.ThermometerFault"); } }
					/// <summary>
					/// The trailing 2 sits in both the name and the key, so this is a separate
					/// entry from TechTrainDisturbance, not an overload or an alias. The two are
					/// looked up independently.
					/// </summary>
					public static string TechTrainDisturbance2 { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.TechTrainDisturbance2"); } }
					public static string FailedTrainOn { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.FailedTrainOn"); } }
					public static string InnerZoneRestored { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.InnerZoneRestored"); } }
					/// <summary>
					/// DepartmentArmed is the last property. A new subtype string follows the same
					/// one-line pattern: a get-only static property whose literal key is the shared
					/// prefix plus the property's own name, returning Translate's result directly.
					/// </summary>
					public static string DepartmentArmed { get { return LocalizationManager.Instance.Translate(@"Plugins.Integration.RusGuard.EventSubTypeCodes.DepartmentArmed"); } }
				}
			}
		}
	}
}
