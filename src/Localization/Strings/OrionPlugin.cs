/*
 * Provides the plugin's interface and event texts as static read-only properties. Each getter asks
 * the shared LocalizationManager instance to translate a key made of the prefix "OrionPlugin." and
 * the property's own name. Nothing is cached, so every read makes a new Translate call and returns
 * text for whatever language the manager holds at that moment. The class keeps no state and needs
 * no setup, but LocalizationManager.Instance must be usable before any property is read. Because
 * C# forbids two members with the same name in one class, the keys built here are unique.
 */
namespace Localization.Strings
{
    /// <summary>
    /// Static, so it is never instantiated and callers read the texts directly, as in
    /// OrionPlugin.Settings. The "OrionPlugin." prefix is written out again in every getter. If one
    /// getter gets a different prefix, only that property looks in a different key group, and
    /// nothing at compile time catches the mismatch.
    /// </summary>
    public static class OrionPlugin
    {
        /// <summary>
        /// nameof(Event) is replaced at compile time by the constant "Event", so this getter looks
        /// up "OrionPlugin.Event". Renaming the property with a refactoring tool silently changes
        /// the key, and the matching entry in the translation data must be renamed as well.
        /// </summary>
        public static string Event => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event));
        public static string EventGenerator => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(EventGenerator));
        /// <summary>
        /// nameof yields only the simple member name "ID", not "OrionPlugin.ID", which is why the
        /// prefix is joined on by hand. The resulting key is exactly "OrionPlugin.ID", with the
        /// letter case kept.
        /// </summary>
        public static string ID => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(ID));
        public static string Server => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Server));
        /// <summary>
        /// The key is "OrionPlugin.BD", exactly as written. Whether a differently cased entry would
        /// match depends entirely on how Translate compares keys.
        /// </summary>
        public static string BD => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(BD));
        public static string User => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(User));
        public static string Password => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Password));
        /// <summary>
        /// Settings and Apply follow the same pattern. A form that reads them once and keeps the
        /// strings will not pick up a later language change until it reads the properties again.
        /// </summary>
        public static string Settings => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Settings));
        public static string Apply => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Apply));
        public static string Zone => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Zone));
        /// <summary>
        /// Par1 here and Par2 through Par4 further down share one naming scheme, so their keys
        /// differ only in the final digit, for example "OrionPlugin.Par1" and "OrionPlugin.Par4".
        /// </summary>
        public static string Par1 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Par1));
        public static string IDComp => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(IDComp));
        public static string DoorIndex => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(DoorIndex));
        public static string RazdIndex => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(RazdIndex));
        /// <summary>
        /// HozOrgan and HozGuest produce the keys "OrionPlugin.HozOrgan" and
        /// "OrionPlugin.HozGuest". Their names are kept as they are because each name is also its
        /// translation key.
        /// </summary>
        public static string HozOrgan => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(HozOrgan));
        public static string HozGuest => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(HozGuest));
        public static string Par2 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Par2));
        public static string Par3 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Par3));
        public static string Par4 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Par4));
        /// <summary>
        /// Mode, ReaderIndex, ComeIn and ComeOut are plain texts built the same way. Each access
        /// performs a separate lookup.
        /// </summary>
        public static string Mode => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Mode));
        public static string ReaderIndex => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(ReaderIndex));
        public static string ComeIn => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(ComeIn));
        public static string ComeOut => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(ComeOut));
        /// <summary>
        /// Event properties carry a number in their name, and that number becomes part of the key,
        /// so Event17 reads "OrionPlugin.Event17". The numbers skip many values, and only the ones
        /// declared here have a property. Code that starts from a number held at run time cannot
        /// reach these members by name; it would have to build the same "OrionPlugin.Event" +
        /// number string itself to get the same translation.
        /// </summary>
        public static string Event1 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1));
        public static string Event2 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event2));
        public static string Event3 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event3));
        public static string Event17 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event17));
        public static string Event23 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event23));
        public static string Event24 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event24));
        public static string Event25 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event25));
        public static string Event26 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event26));
        public static string Event27 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event27));
        public static string Event28 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event28));
        public static string Event29 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event29));
        public static string Event30 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event30));
        public static string Event31 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event31));
        public static string Event32 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event32));
        public static string Event33 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event33));
        public static string Event35 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event35));
        public static string Event36 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event36));
        public static string Event37 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event37));
        public static string Event41 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event41));
        public static string Event44 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event44));
        public static string Event45 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event45));
        public static string Event47 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event47));
        public static string Event67 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event67));
        public static string Event69 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event69));
        public static string Event70 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event70));
        public static string Event73 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event73));
        public static string Event76 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event76));
        public static string Event78 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event78));
        /// <summary>
        /// From here the numbers reach three digits. The scheme stays the same: Event109 looks up
        /// "OrionPlugin.Event109". No padding or separator is added, so "Event109" and a key such
        /// as "Event1" + "09" would be the same text.
        /// </summary>
        public static string Event109 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event109));
        public static string Event110 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event110));
        public static string Event117 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event117));
        public static string Event118 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event118));
        public static string Event119 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event119));
        public static string Event121 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event121));
        public static string Event122 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event122));
        public static string Event123 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event123));
        public static string Event126 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event126));
        public static string Event127 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event127));
        public static string Event149 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event149));
        public static string Event152 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event152));
        public static string Event158 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event158));
        public static string Event165 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event165));
        public static string Event187 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event187));
        public static string Event188 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event188));
        public static string Event189 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event189));
        public static string Event190 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event190));
        public static string Event191 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event191));
        public static string Event201 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event201));
        public static string Event214 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event214));
        public static string Event215 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event215));
        public static string Event216 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event216));
        public static string Event217 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event217));
        public static string Event218 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event218));
        public static string Event219 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event219));
        public static string Event222 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event222));
        public static string Event238 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event238));
        public static string Event239 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event239));
        public static string Event240 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event240));
        public static string Event241 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event241));
        public static string Event242 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event242));
        public static string Event250 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event250));
        public static string Event251 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event251));
        public static string Event265 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event265));
        public static string Event270 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event270));
        public static string Event271 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event271));
        public static string Event272 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event272));
        public static string Event273 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event273));
        public static string Event274 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event274));
        public static string Event280 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event280));
        public static string Event281 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event281));
        /// <summary>
        /// Four-digit numbers use the same concatenation: Event1035 yields "OrionPlugin.Event1035".
        /// The digits are taken from the member name, not computed, so there is no overflow or
        /// formatting step.
        /// </summary>
        public static string Event1035 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1035));
        public static string Event1133 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1133));
        public static string Event1136 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1136));
        public static string Event1204 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1204));
        public static string Event1205 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1205));
        public static string Event1531 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1531));
        public static string Event1532 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1532));
        public static string Event1533 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1533));
        /// <summary>
        /// The TestConnection, SuccessConnect, FailedConnect and TryConnect texts are looked up at
        /// the moment they are read. A message built while a connection attempt is running uses the
        /// language active at that point.
        /// </summary>
        public static string TestConnection => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(TestConnection));
        public static string SuccessConnect => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(SuccessConnect));
        public static string FailedConnect => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(FailedConnect));
        public static string TryConnect => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(TryConnect));
        /// <summary>
        /// The key is "OrionPlugin.NullFileds", spelled exactly like the property. Changing the
        /// name in code without changing the entry in the translation data would make the lookup
        /// miss.
        /// </summary>
        public static string NullFileds => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(NullFileds));
        /// <summary>
        /// Event1211 and Event1212 come after the connection texts rather than in numeric order. A
        /// property's position in the class has no effect on lookup, because the key depends only
        /// on its name.
        /// </summary>
        public static string Event1211 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1211));
        public static string Event1212 => LocalizationManager.Instance.Translate("OrionPlugin." + nameof(Event1212));
    }
}
