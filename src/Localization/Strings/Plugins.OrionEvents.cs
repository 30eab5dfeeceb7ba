#pragma warning disable 1591

namespace Localization.Strings
{
	public static partial class Plugins
	{
		public static partial class Integration
		{
			public static partial class Orion
			{
				public static partial class EventStatuses
				{
					/// <summary>
					/// The key is the type path without the namespace,
					/// Plugins.Integration.Orion.EventStatuses, followed by the property name. The
					/// translation data must hold an entry under exactly that text. The key is a
					/// string literal, not built with nameof, so renaming the property leaves the
					/// key as it was, and the compiler never checks that the two agree.
					/// </summary>
					public static string ErrorWhileGetEvents { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetEvents"); } }
					/// <summary>
					/// Because the getter calls Translate on every read, a caller that keeps the
					/// returned string keeps the text as it was at that moment. Reading the
					/// property again returns whatever Translate gives at the later time, so
					/// callers that need current text should read the property each time rather
					/// than store it.
					/// </summary>
					public static string ErrorWhileGetPersons { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetPersons"); } }
					/// <summary>
					/// The order of these properties is not alphabetical and carries no meaning in
					/// the code shown. Each lookup goes only by its own key, so new entries can be
					/// inserted anywhere in the class without changing what the other properties
					/// return.
					/// </summary>
					public static string ErrorWhileGetSections { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetSections"); } }
					/// <summary>
					/// For example, reading ErrorWhileReceiveEvents passes
					/// Plugins.Integration.Orion.EventStatuses.ErrorWhileReceiveEvents to
					/// Translate. A typo in any segment, such as a misspelled class name, would
					/// send a different key while still compiling cleanly, because the key is only
					/// checked against the translation data at run time.
					/// </summary>
					public static string ErrorWhileReceiveEvents { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileReceiveEvents"); } }
					/// <summary>
					/// Key segments are separated by single dots and are case as written.
					/// ErrorWhileGetEntryPoints here must match the entry name letter for letter,
					/// including its capitals.
					/// </summary>
					public static string ErrorWhileGetEntryPoints { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetEntryPoints"); } }
					public static string ErrorWhileGetEventTypes { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetEventTypes"); } }
					/// <summary>
					/// LocalizationManager.Instance is read inside each getter rather than captured
					/// once in a field. Each access therefore goes through whatever instance that
					/// property returns at the moment of the call.
					/// </summary>
					public static string ErrorWhileGetLoginToken { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetLoginToken"); } }
					public static string ErrorWhileGetModuleVersion { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetModuleVersion"); } }
					/// <summary>
					/// This segment is longer than the others but follows the same rule: key equals
					/// class path plus property name. Shortening the property name alone would
					/// leave the old, longer key in place.
					/// </summary>
					public static string ErrorWhileInitializeOrionPlugin { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileInitializeOrionPlugin"); } }
					/// <summary>
					/// A new status message belongs in this nested class with a key that starts
					/// with Plugins.Integration.Orion.EventStatuses. EventStatuses is partial, so a
					/// member with the same name declared in another part of it would be a
					/// duplicate-definition compile error.
					/// </summary>
					public static string ErrorWhileGetSectionsGroup { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventStatuses.ErrorWhileGetSectionsGroup"); } }
				}
				
				public static partial class EventTypeDescription
				{
					/// <summary>
					/// Description properties follow the pattern EventN, with the key
					/// Plugins.Integration.Orion.EventTypeDescription.EventN, so the number in the
					/// name and in the key must match. For Event1 the key ends in .Event1,
					/// unpadded, not .Event001. The numbers lie between 1 and 250, but many values
					/// in that range have no property.
					/// </summary>
					public static string Event1 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event1"); } }
					/// <summary>
					/// Each EventN getter behaves the same way as the status getters above. It
					/// makes one Translate call per read with its own literal key, and nothing ties
					/// it to any neighbouring property.
					/// </summary>
					public static string Event2 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event2"); } }
					public static string Event3 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event3"); } }
					public static string Event4 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event4"); } }
					public static string Event5 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event5"); } }
					public static string Event6 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event6"); } }
					public static string Event7 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event7"); } }
					public static string Event8 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event8"); } }
					public static string Event9 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event9"); } }
					/// <summary>
					/// Event10 ends the first unbroken run, 1 through 10. The next property is
					/// Event14, so 11, 12 and 13 have no member in this class.
					/// </summary>
					public static string Event10 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event10"); } }
					public static string Event14 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event14"); } }
					/// <summary>
					/// The number 16 is absent between Event15 and Event17. Any number outside the
					/// listed set has no member to read here.
					/// </summary>
					public static string Event15 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event15"); } }
					/// <summary>
					/// Event17 through Event42 form an unbroken run of 26 properties, each with the
					/// key ending in its own number.
					/// </summary>
					public static string Event17 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event17"); } }
					public static string Event18 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event18"); } }
					public static string Event19 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event19"); } }
					public static string Event20 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event20"); } }
					public static string Event21 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event21"); } }
					public static string Event22 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event22"); } }
					public static string Event23 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event23"); } }
					public static string Event24 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event24"); } }
					public static string Event25 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event25"); } }
					public static string Event26 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event26"); } }
					/// <summary>
					/// As a traced example, reading Event27 sends
					/// Plugins.Integration.Orion.EventTypeDescription.Event27 to Translate and
					/// returns its result unchanged.
					/// </summary>
					public static string Event27 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event27"); } }
					public static string Event28 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event28"); } }
					public static string Event29 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event29"); } }
					public static string Event30 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event30"); } }
					public static string Event31 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event31"); } }
					public static string Event32 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event32"); } }
					public static string Event33 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event33"); } }
					public static string Event34 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event34"); } }
					public static string Event35 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event35"); } }
					public static string Event36 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event36"); } }
					public static string Event37 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event37"); } }
					public static string Event38 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event38"); } }
					public static string Event39 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event39"); } }
					public static string Event40 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event40"); } }
					public static string Event41 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event41"); } }
					public static string Event42 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event42"); } }
					/// <summary>
					/// Event44 follows Event42, so 43 is skipped. Event44 through Event47 are
					/// consecutive.
					/// </summary>
					public static string Event44 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event44"); } }
					public static string Event45 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event45"); } }
					public static string Event46 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event46"); } }
					public static string Event47 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event47"); } }
					/// <summary>
					/// After Event47 the next number is 58, leaving the ten values 48 through 57
					/// without a property.
					/// </summary>
					public static string Event58 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event58"); } }
					/// <summary>
					/// Event67 follows Event58, so 59 through 66 are skipped.
					/// </summary>
					public static string Event67 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event67"); } }
					/// <summary>
					/// The number 68 is skipped. Event69 starts a run that continues through
					/// Event80.
					/// </summary>
					public static string Event69 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event69"); } }
					public static string Event70 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event70"); } }
					public static string Event71 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event71"); } }
					public static string Event72 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event72"); } }
					public static string Event73 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event73"); } }
					public static string Event74 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event74"); } }
					public static string Event75 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event75"); } }
					public static string Event76 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event76"); } }
					public static string Event77 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event77"); } }
					public static string Event78 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event78"); } }
					public static string Event79 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event79"); } }
					public static string Event80 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event80"); } }
					/// <summary>
					/// The number 81 is skipped. Event82, Event83 and Event84 are consecutive.
					/// </summary>
					public static string Event82 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event82"); } }
					public static string Event83 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event83"); } }
					public static string Event84 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event84"); } }
					/// <summary>
					/// The next property is Event90, so 85 through 89 have none. Event90 and
					/// Event91 form a pair.
					/// </summary>
					public static string Event90 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event90"); } }
					public static string Event91 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event91"); } }
					/// <summary>
					/// Event94 follows Event91, leaving out 92 and 93. A run begins here and
					/// continues through Event103.
					/// </summary>
					public static string Event94 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event94"); } }
					public static string Event95 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event95"); } }
					public static string Event96 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event96"); } }
					public static string Event97 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event97"); } }
					public static string Event98 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event98"); } }
					public static string Event99 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event99"); } }
					/// <summary>
					/// Here the number reaches three digits. The key simply ends in .Event100, with
					/// no separator or padding change.
					/// </summary>
					public static string Event100 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event100"); } }
					public static string Event101 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event101"); } }
					public static string Event102 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event102"); } }
					public static string Event103 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event103"); } }
					/// <summary>
					/// Event109 follows Event103, so 104 through 108 are absent. Event109 through
					/// Event114 are consecutive.
					/// </summary>
					public static string Event109 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event109"); } }
					public static string Event110 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event110"); } }
					public static string Event111 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event111"); } }
					public static string Event112 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event112"); } }
					public static string Event113 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event113"); } }
					public static string Event114 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event114"); } }
					/// <summary>
					/// Event117 follows Event114, skipping 115 and 116. Event117 through Event119
					/// are consecutive.
					/// </summary>
					public static string Event117 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event117"); } }
					public static string Event118 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event118"); } }
					public static string Event119 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event119"); } }
					/// <summary>
					/// The number 120 is skipped between Event119 and Event121. After Event123, the
					/// values 124 and 125 are skipped before Event126.
					/// </summary>
					public static string Event121 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event121"); } }
					public static string Event122 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event122"); } }
					public static string Event123 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event123"); } }
					public static string Event126 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event126"); } }
					public static string Event127 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event127"); } }
					public static string Event128 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event128"); } }
					/// <summary>
					/// The number 129 is missing between Event128 and Event130. After Event131, the
					/// list jumps past 132 through 134.
					/// </summary>
					public static string Event130 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event130"); } }
					public static string Event131 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event131"); } }
					/// <summary>
					/// Event135 begins the longest unbroken run in the class: 135 through 161,
					/// twenty-seven properties.
					/// </summary>
					public static string Event135 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event135"); } }
					public static string Event136 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event136"); } }
					public static string Event137 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event137"); } }
					public static string Event138 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event138"); } }
					public static string Event139 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event139"); } }
					public static string Event140 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event140"); } }
					public static string Event141 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event141"); } }
					public static string Event142 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event142"); } }
					public static string Event143 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event143"); } }
					public static string Event144 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event144"); } }
					public static string Event145 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event145"); } }
					public static string Event146 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event146"); } }
					public static string Event147 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event147"); } }
					public static string Event148 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event148"); } }
					public static string Event149 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event149"); } }
					public static string Event150 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event150"); } }
					public static string Event151 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event151"); } }
					public static string Event152 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event152"); } }
					public static string Event153 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event153"); } }
					public static string Event154 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event154"); } }
					public static string Event155 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event155"); } }
					public static string Event156 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event156"); } }
					public static string Event157 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event157"); } }
					public static string Event158 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event158"); } }
					public static string Event159 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event159"); } }
					public static string Event160 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event160"); } }
					public static string Event161 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event161"); } }
					/// <summary>
					/// Event165 stands alone. The values 162 through 164 precede it and 166 through
					/// 171 follow it, none of them with a property.
					/// </summary>
					public static string Event165 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event165"); } }
					/// <summary>
					/// Event172 and Event173 are a pair. The next number is 187, which leaves the
					/// widest gap in the class: the thirteen values 174 through 186.
					/// </summary>
					public static string Event172 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event172"); } }
					public static string Event173 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event173"); } }
					/// <summary>
					/// Event187 starts a run that continues through Event206, twenty properties.
					/// </summary>
					public static string Event187 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event187"); } }
					public static string Event188 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event188"); } }
					public static string Event189 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event189"); } }
					public static string Event190 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event190"); } }
					public static string Event191 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event191"); } }
					public static string Event192 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event192"); } }
					public static string Event193 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event193"); } }
					public static string Event194 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event194"); } }
					public static string Event195 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event195"); } }
					public static string Event196 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event196"); } }
					public static string Event197 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event197"); } }
					public static string Event198 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event198"); } }
					public static string Event199 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event199"); } }
					public static string Event200 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event200"); } }
					public static string Event201 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event201"); } }
					public static string Event202 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event202"); } }
					public static string Event203 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event203"); } }
					public static string Event204 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event204"); } }
					public static string Event205 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event205"); } }
					public static string Event206 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event206"); } }
					/// <summary>
					/// The values 207 through 210 are skipped. Event211 starts a run of twenty-four
					/// properties that ends at Event234.
					/// </summary>
					public static string Event211 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event211"); } }
					public static string Event212 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event212"); } }
					public static string Event213 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event213"); } }
					public static string Event214 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event214"); } }
					public static string Event215 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event215"); } }
					public static string Event216 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event216"); } }
					public static string Event217 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event217"); } }
					public static string Event218 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event218"); } }
					public static string Event219 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event219"); } }
					public static string Event220 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event220"); } }
					public static string Event221 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event221"); } }
					public static string Event222 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event222"); } }
					public static string Event223 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event223"); } }
					public static string Event224 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event224"); } }
					/// <summary>
					/// As with the other entries, Event225 reads its key on every access. Two
					/// properties could return the same text only if the translation data maps
					/// their distinct keys to equal strings.
					/// </summary>
					public static string Event225 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event225"); } }
					public static string Event226 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event226"); } }
					public static string Event227 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event227"); } }
					public static string Event228 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event228"); } }
					public static string Event229 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event229"); } }
					public static string Event230 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event230"); } }
					public static string Event231 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event231"); } }
					public static string Event232 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event232"); } }
					public static string Event233 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event233"); } }
					public static string Event234 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event234"); } }
					/// <summary>
					/// The values 235 and 236 are skipped. Event237 starts the final run of
					/// fourteen properties, which ends at Event250.
					/// </summary>
					public static string Event237 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event237"); } }
					public static string Event238 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event238"); } }
					public static string Event239 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event239"); } }
					public static string Event240 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event240"); } }
					public static string Event241 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event241"); } }
					public static string Event242 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event242"); } }
					public static string Event243 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event243"); } }
					public static string Event244 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event244"); } }
					public static string Event245 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event245"); } }
					public static string Event246 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event246"); } }
					public static string Event247 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event247"); } }
					public static string Event248 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event248"); } }
					public static string Event249 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event249"); } }
					/// <summary>
					/// Event250 is the highest number declared. A new description goes after it, or
					/// into a gap, with an EventN key that matches its name. Because
					/// EventTypeDescription is partial, reusing a name already declared in any part
					/// of it fails to compile.
					/// </summary>
					public static string Event250 { get { return LocalizationManager.Instance.Translate("Plugins.Integration.Orion.EventTypeDescription.Event250"); } }
				}
			}
		}
	}
}
#pragma warning restore 1591
