/*
 * Maps each piece of Configurator interface text to a static, read-only string property, grouped
 * in nested static classes for the servers tab, the profiles editor and the bot service. Every
 * getter reads LocalizationManager.Instance and passes one fixed dotted key to Translate, then
 * returns the result unchanged. Each key is the nesting path (Configurator, the nested class, then
 * any sub-class) followed by the property name, so the nesting decides which translation entry a
 * property reaches. No state is kept in these classes, and the properties can be read in any
 * order, since each read does its own lookup.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ServersTab {
            /// <summary>
            /// Translate runs again on every read of this property, because nothing is cached in
            /// these classes. Text a caller stores keeps the value from the moment it was read,
            /// while a fresh read returns whatever Translate gives at that time.
            /// </summary>
            public static string Paste {
                get {
                    // The whole getter is a pass-through: if Translate returns null or an empty
                    // string, this property returns the same value, with no fallback here. If
                    // LocalizationManager.Instance is null, reading the property throws a
                    // NullReferenceException.
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Paste");
                }
            }
            /// <summary>
            /// The key is a literal, not built with nameof, so renaming this property leaves the
            /// key unchanged, and editing the literal changes which translation entry is read even
            /// if the property name stays the same.
            /// </summary>
            public static string KeyNumberIsPaste {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.KeyNumberIsPaste");
                }
            }
            /// <summary>
            /// Every key in this class starts with "Configurator.ServersTab.", which follows the
            /// class nesting Configurator then ServersTab, not the namespace Localization.Strings.
            /// A new property added here needs the same prefix, or its text will come from outside
            /// this group.
            /// </summary>
            public static string LicenseInfo {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.LicenseInfo");
                }
            }
            /// <summary>
            /// Cameras and the singular Camera further down are separate keys,
            /// "Configurator.ServersTab.Cameras" and "Configurator.ServersTab.Camera", so each has
            /// its own translation entry.
            /// </summary>
            public static string Cameras {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Cameras");
                }
            }
            /// <summary>
            /// Address and PublicAddress use separate keys, so changing the translation of one does
            /// not affect the other.
            /// </summary>
            public static string Address {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Address");
                }
            }
            /// <summary>
            /// This key, "Configurator.ServersTab.Port", is separate from
            /// "Configurator.BotService.Monitoring.Port" in the Monitoring class, so the two Port
            /// properties resolve on their own even though their names are the same.
            /// </summary>
            public static string Port {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Port");
                }
            }
            /// <summary>
            /// The getter only supplies message text. Nothing in this class checks whether
            /// replication can be turned on, so the caller decides when to show this string.
            /// </summary>
            public static string CantActivateReplication {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CantActivateReplication");
                }
            }
            /// <summary>
            /// ServerAddressPortTitle, ChangeAddressAndPort, ApplyAddressAndPort and CancelEditing
            /// are four separate keys, and each must exist in the translation source for its own
            /// text to appear.
            /// </summary>
            public static string ServerAddressPortTitle {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerAddressPortTitle");
                }
            }
            public static string ChangeAddressAndPort {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ChangeAddressAndPort");
                }
            }
            public static string ApplyAddressAndPort {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ApplyAddressAndPort");
                }
            }
            public static string CancelEditing {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CancelEditing");
                }
            }
            /// <summary>
            /// PortNotSpecified and PortNotInRange only return message text. No port is parsed or
            /// range-checked in this code, so the limits behind the range message are set by
            /// whatever code shows it.
            /// </summary>
            public static string PortNotSpecified {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.PortNotSpecified");
                }
            }
            public static string PortNotInRange {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.PortNotInRange");
                }
            }
            /// <summary>
            /// WrongNetworkAddress and WrongNetworkPort, near the end of this class, are separate
            /// keys, so the two messages can be translated on their own.
            /// </summary>
            public static string WrongNetworkAddress {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.WrongNetworkAddress");
                }
            }
            /// <summary>
            /// Text only; which cameras are bound to a server is not known here, and any counts or
            /// names would have to be added by the caller.
            /// </summary>
            public static string CamerasBoundToServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CamerasBoundToServer");
                }
            }
            /// <summary>
            /// MainServer, Reserving and Replication are three separate keys, one for each server
            /// role shown in this class, each translated on its own.
            /// </summary>
            public static string MainServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.MainServer");
                }
            }
            public static string Reserving {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Reserving");
                }
            }
            public static string Replication {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Replication");
                }
            }
            /// <summary>
            /// The three Unbind keys differ only in the role named after UnbindCurrent, and each
            /// needs its own translation entry, because no key is built by joining parts together.
            /// </summary>
            public static string UnbindCurrentMainServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindCurrentMainServer");
                }
            }
            public static string UnbindCurrentReservingServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindCurrentReservingServer");
                }
            }
            public static string UnbindCurrentReplicationServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindCurrentReplicationServer");
                }
            }
            /// <summary>
            /// ServerIs and the IsMain, IsReserving and IsReplication keys below are fetched one by
            /// one, so anything that joins them into a sentence does so outside this class, and the
            /// translations must read well when placed side by side.
            /// </summary>
            public static string ServerIs {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerIs");
                }
            }
            public static string IsMain {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.IsMain");
                }
            }
            public static string IsReserving {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.IsReserving");
                }
            }
            public static string IsReplication {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.IsReplication");
                }
            }
            /// <summary>
            /// The key keeps the spelling "UnbindingConformationText", and the translation entry
            /// must use exactly that spelling for this property to find its text, as must the
            /// matching Title key below.
            /// </summary>
            public static string UnbindingConformationText {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindingConformationText");
                }
            }
            public static string UnbindingConformationTitle {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindingConformationTitle");
                }
            }
            /// <summary>
            /// FromMainServer, FromReservingServer and FromReplicationServer follow the same three
            /// roles as MainServer, Reserving and Replication but use their own keys, so their
            /// wording can differ from those labels.
            /// </summary>
            public static string FromMainServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.FromMainServer");
                }
            }
            public static string FromReservingServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.FromReservingServer");
                }
            }
            public static string FromReplicationServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.FromReplicationServer");
                }
            }
            /// <summary>
            /// ForCameras is a separate key from Cameras, CamerasList and CamerasListForServers, so
            /// each camera-related phrase is translated on its own.
            /// </summary>
            public static string ForCameras {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ForCameras");
                }
            }
            /// <summary>
            /// GetDataAboutMainServer and ConnectingToServer are plain strings. No progress or
            /// connection state is tracked here.
            /// </summary>
            public static string GetDataAboutMainServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.GetDataAboutMainServer");
                }
            }
            public static string ConnectingToServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ConnectingToServer");
                }
            }
            /// <summary>
            /// CheckIntegrity and CheckIntegrityBeforeDetach are separate keys, so the text used
            /// before a detach can differ from the general one.
            /// </summary>
            public static string CheckIntegrity {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CheckIntegrity");
                }
            }
            public static string CheckIntegrityBeforeDetach {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CheckIntegrityBeforeDetach");
                }
            }
            public static string CheckServerState {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CheckServerState");
                }
            }
            /// <summary>
            /// NoCamerasAttached and EmptyLicInfo are fixed texts. Deciding that a list or licence
            /// block is empty is left to the caller.
            /// </summary>
            public static string NoCamerasAttached {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NoCamerasAttached");
                }
            }
            public static string EmptyLicInfo {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.EmptyLicInfo");
                }
            }
            /// <summary>
            /// The four Server...Error keys (Disconnect, License, Blocked, Archive) are separate
            /// entries, and none of them carries error details, so any details must be added by the
            /// caller.
            /// </summary>
            public static string ServerDisconnectError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerDisconnectError");
                }
            }
            public static string ServerLicenseError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerLicenseError");
                }
            }
            public static string ServerBlockedError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerBlockedError");
                }
            }
            public static string ServerArchiveError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerArchiveError");
                }
            }
            /// <summary>
            /// TryFixDisconnectError and NeedTryFixServer come through the same Translate
            /// pass-through as the error texts above, with no link between them in this code.
            /// </summary>
            public static string TryFixDisconnectError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.TryFixDisconnectError");
                }
            }
            public static string NeedTryFixServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NeedTryFixServer");
                }
            }
            /// <summary>
            /// ScenarioError and ScenarioActionError use separate keys in the ServersTab group,
            /// even though the name ties them to scenarios and not to servers.
            /// </summary>
            public static string ScenarioError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ScenarioError");
                }
            }
            public static string ScenarioActionError {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ScenarioActionError");
                }
            }
            public static string AutoBindings {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.AutoBindings");
                }
            }
            public static string Multicast {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Multicast");
                }
            }
            /// <summary>
            /// DetachButton, DetachCamera and CannotDetachServer are three separate keys, so
            /// button, action and refusal texts are translated on their own.
            /// </summary>
            public static string DetachButton {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.DetachButton");
                }
            }
            /// <summary>
            /// This key also keeps the "Conformation" spelling and is separate from
            /// UnbindingConformationText, so the text for a single channel has its own entry.
            /// </summary>
            public static string UnbindingConformationForOneChannelText {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UnbindingConformationForOneChannelText");
                }
            }
            /// <summary>
            /// ReservingServer and ReplicationServer are separate from the shorter Reserving and
            /// Replication keys above, so the short and long role labels each need their own
            /// translations.
            /// </summary>
            public static string ReservingServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ReservingServer");
                }
            }
            public static string ReplicationServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ReplicationServer");
                }
            }
            public static string Camera {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Camera");
                }
            }
            /// <summary>
            /// The key ends in "Ip" exactly as written in the literal. NetworkLicenseIp further
            /// down is a different key.
            /// </summary>
            public static string Ip {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Ip");
                }
            }
            /// <summary>
            /// Main is separate from MainServer and IsMain, so these three labels for the main role
            /// can be worded differently.
            /// </summary>
            public static string Main {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Main");
                }
            }
            /// <summary>
            /// ServerRole and CameraBindingToServerType are headers fetched one by one. No role or
            /// binding values are listed here.
            /// </summary>
            public static string ServerRole {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ServerRole");
                }
            }
            public static string DetachCamera {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.DetachCamera");
                }
            }
            public static string CameraBindingToServerType {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CameraBindingToServerType");
                }
            }
            /// <summary>
            /// ArchiveMarksCategoriesHelp lives in the ServersTab group by its key prefix, so its
            /// translation entry must sit under "Configurator.ServersTab." to be found.
            /// </summary>
            public static string ArchiveMarksCategoriesHelp {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ArchiveMarksCategoriesHelp");
                }
            }
            /// <summary>
            /// SaveWait is fetched on each read like every other property, so code that shows it
            /// while saving gets the current translation each time it reads it.
            /// </summary>
            public static string SaveWait {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.SaveWait");
                }
            }
            public static string CameraLink {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CameraLink");
                }
            }
            public static string CamerasList {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CamerasList");
                }
            }
            public static string CamerasListForServers {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CamerasListForServers");
                }
            }
            public static string CannotDetachServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.CannotDetachServer");
                }
            }
            /// <summary>
            /// NeedUpdate and NeedUpdateConfigurator are separate keys. No version check happens in
            /// this class.
            /// </summary>
            public static string NeedUpdate {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NeedUpdate");
                }
            }
            /// <summary>
            /// SslPort is separate from Port, so the two port labels can be translated differently.
            /// </summary>
            public static string SslPort {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.SslPort");
                }
            }
            /// <summary>
            /// Security, SecurityConnection and HttpConnectionsDeny return label text only. No
            /// connection setting is read or changed by these getters.
            /// </summary>
            public static string Security {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Security");
                }
            }
            public static string SecurityConnection {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.SecurityConnection");
                }
            }
            public static string HttpConnectionsDeny {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.HttpConnectionsDeny");
                }
            }
            public static string NeedUpdateConfigurator {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NeedUpdateConfigurator");
                }
            }
            /// <summary>
            /// Licenses and the keys that follow through NetworkLicenseIp are label texts. No
            /// licence count or host value comes from this code, so any numbers are inserted
            /// elsewhere.
            /// </summary>
            public static string Licenses {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Licenses");
                }
            }
            public static string OnThisServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.OnThisServer");
                }
            }
            public static string UsedOnNetworkKey {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UsedOnNetworkKey");
                }
            }
            public static string AllOnNetworkKey {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.AllOnNetworkKey");
                }
            }
            public static string NetworkLicenseHostName {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NetworkLicenseHostName");
                }
            }
            public static string NetworkLicenseIp {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NetworkLicenseIp");
                }
            }
            /// <summary>
            /// TabCloud sits in the ServersTab group by its key prefix, so its translation must be
            /// filed under "Configurator.ServersTab.".
            /// </summary>
            public static string TabCloud {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.TabCloud");
                }
            }
            /// <summary>
            /// Connection, ConnectionSuccess, NotConnection, AuthenticationFailed and
            /// ConnectionFailed are five separate keys. Which one to show is decided by the caller,
            /// not here.
            /// </summary>
            public static string Connection {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.Connection");
                }
            }
            public static string ConnectionSuccess {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ConnectionSuccess");
                }
            }
            public static string NotConnection {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.NotConnection");
                }
            }
            public static string AuthenticationFailed {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.AuthenticationFailed");
                }
            }
            public static string ConnectionFailed {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.ConnectionFailed");
                }
            }
            /// <summary>
            /// VideoAnalytics and VideoAnalyticsServer are separate keys, so the short and long
            /// labels need separate translations.
            /// </summary>
            public static string VideoAnalytics {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.VideoAnalytics");
                }
            }
            public static string VideoAnalyticsServer {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.VideoAnalyticsServer");
                }
            }
            public static string PublicAddress {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.PublicAddress");
                }
            }
            /// <summary>
            /// UsePublicAddress is separate from PublicAddress, so the label for the option and the
            /// label for the field can differ.
            /// </summary>
            public static string UsePublicAddress {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.UsePublicAddress");
                }
            }
            public static string WrongNetworkPort {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ServersTab.WrongNetworkPort");
                }
            }
        }

        /// <summary>
        /// ProfilesEditor is not declared partial, unlike ServersTab and BotService, so other files
        /// cannot add members to it; a new profiles-editor string has to be added inside this
        /// declaration. Its keys start with "Configurator.ProfilesEditor.".
        /// </summary>
        public static class ProfilesEditor
        {
            /// <summary>
            /// This and the following properties use a spread-out brace layout, but they behave the
            /// same as the compact getters: one Translate call per read, with the result returned
            /// as is.
            /// </summary>
            public static string TreeHeaderInProfilesSettings
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.TreeHeaderInProfilesSettings");
                }
            }

            /// <summary>
            /// TreeHeaderInProfilesSettings and GridHeaderInProfilesSettings are separate keys, so
            /// each header has its own translation entry.
            /// </summary>
            public static string GridHeaderInProfilesSettings
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.GridHeaderInProfilesSettings");
                }
            }

            /// <summary>
            /// AvailableGrids uses the compact layout; the layout makes no difference to the
            /// lookup, which still uses the "Configurator.ProfilesEditor." prefix.
            /// </summary>
            public static string AvailableGrids {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.AvailableGrids");
                }
            }

            /// <summary>
            /// NewProfileTourDefaultName is re-translated on each read, so a name already given to
            /// a new item keeps the text it had when it was read, even if the translation changes
            /// later.
            /// </summary>
            public static string NewProfileTourDefaultName
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.NewProfileTourDefaultName");
                }
            }

            /// <summary>
            /// ProfilesSearchText only supplies text. No search or filtering happens in this class.
            /// </summary>
            public static string ProfilesSearchText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.ProfilesSearchText");
                }
            }

            /// <summary>
            /// All is separate from any other key named All, since the ProfilesEditor prefix makes
            /// the full key "Configurator.ProfilesEditor.All".
            /// </summary>
            public static string All
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.All");
                }
            }

            /// <summary>
            /// Profiles and ProfileTours, and the singular Profile below, are three separate
            /// entries, so the plural, singular and tour labels are each translated on their own.
            /// </summary>
            public static string Profiles
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.Profiles");
                }
            }

            public static string ProfileTours
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.ProfileTours");
                }
            }

            /// <summary>
            /// CreateProfileTour and CreateProfile below are separate keys, so the two creation
            /// actions can be worded differently.
            /// </summary>
            public static string CreateProfileTour
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.CreateProfileTour");
                }
            }

            public static string Profile
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.Profile");
                }
            }


            /// <summary>
            /// Actions in ProfilesEditor is separate from Action in BotService, because the class
            /// prefixes differ.
            /// </summary>
            public static string Actions
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.Actions");
                }
            }

            public static string CreateProfile
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.CreateProfile");
                }
            }

            /// <summary>
            /// AutoSwitcher is the last string in ProfilesEditor. Because the class is not partial,
            /// it is also the last one the class can ever hold unless this declaration is edited.
            /// </summary>
            public static string AutoSwitcher
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ProfilesEditor.AutoSwitcher");
                }
            }
        }

        public static partial class BotService
        {
            /// <summary>
            /// Keys in BotService start with "Configurator.BotService.". The class is partial, so
            /// other files may add members that follow the same prefix rule.
            /// </summary>
            public static string SendToMessengerAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SendToMessengerAction");
                }
            }

            /// <summary>
            /// AddUsers is separate from AddUser, AddingUser and Monitoring.AddUser, so these four
            /// near-identical names reach four different translation entries.
            /// </summary>
            public static string AddUsers
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AddUsers");
                }
            }

            /// <summary>
            /// Messenger, ChooseMessenger and MessengerNotAttached are separate keys. Which
            /// messenger is meant is not known to this code.
            /// </summary>
            public static string Messenger
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Messenger");
                }
            }

            public static string Account
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Account");
                }
            }

            public static string Action
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Action");
                }
            }

            /// <summary>
            /// GetLink, LinkToBot, ShareLink and Copy return label text only. No link is built or
            /// copied here.
            /// </summary>
            public static string GetLink
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.GetLink");
                }
            }

            public static string Remove
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Remove");
                }
            }

            public static string UserAdding
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UserAdding");
                }
            }

            public static string ChooseMessenger
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ChooseMessenger");
                }
            }

            /// <summary>
            /// PublicAccess is fetched like every other label. No access setting is read by this
            /// getter.
            /// </summary>
            public static string PublicAccess
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.PublicAccess");
                }
            }
            
            public static string EnterAccount
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.EnterAccount");
                }
            }
            
            public static string LinkToBot
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.LinkToBot");
                }
            }
            
            public static string Copy
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Copy");
                }
            }

            /// <summary>
            /// SendToEmail, EnterEmailAddress, SendEmailError and SendEmailSuccess are fixed texts.
            /// No address is checked or mail sent by these properties.
            /// </summary>
            public static string SendToEmail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SendToEmail");
                }
            }
            
            public static string ShareLink
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ShareLink");
                }
            }
            
            public static string EnterEmailAddress
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.EnterEmailAddress");
                }
            }

            public static string IntegrationWithMessengers
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.IntegrationWithMessengers");
                }
            }
            
            /// <summary>
            /// AuthorizeRequest, Enter and AuthorizeWindowHeader are separate keys, so the request
            /// text, button text and window title can each be translated on their own.
            /// </summary>
            public static string AuthorizeRequest
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AuthorizeRequest");
                }
            }
            
            public static string Enter
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Enter");
                }
            }


            /// <summary>
            /// RegisterRequest, NoAccount and RegisterWindowHeader mirror the authorize group but
            /// use their own keys.
            /// </summary>
            public static string RegisterRequest
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RegisterRequest");
                }
            }
            
            public static string NoAccount
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NoAccount");
                }
            }
            
            public static string AuthorizeWindowHeader
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AuthorizeWindowHeader");
                }
            }
            
            /// <summary>
            /// CompanyAlias and CompanyIdentifier, further down, are separate keys, so the two
            /// labels can be worded differently.
            /// </summary>
            public static string CompanyAlias
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CompanyAlias");
                }
            }
            
            /// <summary>
            /// Password and ConfirmPassword return only the label text for their fields. No
            /// credential passes through these getters.
            /// </summary>
            public static string Password
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Password");
                }
            }

            public static string RegisterWindowHeader
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RegisterWindowHeader");
                }
            }
            
            public static string ConfirmPassword
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ConfirmPassword");
                }
            }
            
            
            /// <summary>
            /// CompanyAlreadyExist and AccountAlreadyRegistred keep those exact spellings in their
            /// keys, and the translation entries must match them.
            /// </summary>
            public static string CompanyAlreadyExist
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CompanyAlreadyExist");
                }
            }
            
            /// <summary>
            /// The key keeps the spelling "RegistringSuccessfull", and the translation entry must
            /// use exactly that spelling for this property to find its text.
            /// </summary>
            public static string RegistringSuccessfull
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RegistringSuccessfull");
                }
            }
            
            public static string IncorrectCredentials
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.IncorrectCredentials");
                }
            }
            
            /// <summary>
            /// LicenceExpirationDate, RegistredUsersCount and MaxUsersCount are labels only. The
            /// date and counts shown next to them come from elsewhere, and the keys keep their
            /// spellings as written.
            /// </summary>
            public static string LicenceExpirationDate
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.LicenceExpirationDate");
                }
            }
            
            public static string RegistredUsersCount
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RegistredUsersCount");
                }
            }
            
            public static string MaxUsersCount
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.MaxUsersCount");
                }
            }
            
            /// <summary>
            /// EnteredAs is a fragment fetched on its own, so any account name shown with it is
            /// added by the caller.
            /// </summary>
            public static string EnteredAs
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.EnteredAs");
                }
            }
            
            public static string AccountAlreadyRegistred
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AccountAlreadyRegistred");
                }
            }
            
            /// <summary>
            /// Telegram, Viber and Facebook go through Translate like any other text, so their
            /// shown names come from the translation entries and can differ from the property
            /// names.
            /// </summary>
            public static string Telegram
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Telegram");
                }
            }
            
            public static string Viber
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Viber");
                }
            }
            
            public static string Facebook
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Facebook");
                }
            }
            
            /// <summary>
            /// Logout, DoLogout and LogoutAccoutQuestion are three separate keys, the last keeping
            /// the spelling "Accout".
            /// </summary>
            public static string Logout
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Logout");
                }
            }
            
            /// <summary>
            /// SettingButton and SettingsWindowTitle are separate keys, so the button and window
            /// texts can differ.
            /// </summary>
            public static string SettingButton
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SettingButton");
                }
            }
            
            public static string CompanyIdentifier
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CompanyIdentifier");
                }
            }
            
            public static string AlreadyAuthorized
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AlreadyAuthorized");
                }
            }
            
            /// <summary>
            /// CompanyStatus is a label only. The status values are in the nested SubscribtionType
            /// class, under longer keys.
            /// </summary>
            public static string CompanyStatus
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CompanyStatus");
                }
            }
            
            public static string SendEmailError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SendEmailError");
                }
            }
            
            public static string SettingsWindowTitle
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SettingsWindowTitle");
                }
            }
            
            /// <summary>
            /// SelectUser and the other user keys here are fixed texts. No user list is held in
            /// this class.
            /// </summary>
            public static string SelectUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SelectUser");
                }
            }
            
            public static string MessengerNotAttached
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.MessengerNotAttached");
                }
            }
            
            public static string SendEmailSuccess
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SendEmailSuccess");
                }
            }
            
            /// <summary>
            /// The key keeps "BrirarelUser" exactly as written, and the translation entry must use
            /// the same literal.
            /// </summary>
            public static string BrirarelUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.BrirarelUser");
                }
            }
            
            public static string MessengerUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.MessengerUser");
                }
            }
            
            /// <summary>
            /// AddBotUserInfoHeader and AddBotUserEmailInfo are separate keys, so the header and
            /// the email hint are translated on their own.
            /// </summary>
            public static string AddBotUserInfoHeader
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AddBotUserInfoHeader");
                }
            }
            
            public static string AddBotUserEmailInfo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AddBotUserEmailInfo");
                }
            }
            
            /// <summary>
            /// Name and NameInfo are separate keys, so the field label and its hint text each need
            /// an entry.
            /// </summary>
            public static string Name
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Name");
                }
            }
            
            public static string NameInfo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NameInfo");
                }
            }
            
            /// <summary>
            /// The key keeps the spelling "AvailabledCamerasGroup", and the translation must be
            /// filed under that exact key.
            /// </summary>
            public static string AvailabledCamerasGroup
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AvailabledCamerasGroup");
                }
            }
            
            /// <summary>
            /// Add and Apply are short button texts in the BotService group. Keys with the same
            /// word in other groups are still separate entries.
            /// </summary>
            public static string Add
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Add");
                }
            }
            
            public static string Apply
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Apply");
                }
            }
            
            /// <summary>
            /// ControlMessenger is fetched on its own and is not tied to Messenger or
            /// ChooseMessenger in this code.
            /// </summary>
            public static string ControlMessenger
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ControlMessenger");
                }
            }
            
            public static string AddUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AddUser");
                }
            }
            
            /// <summary>
            /// Edit here reads "Configurator.BotService.Edit", while UserTable.Edit reads
            /// "Configurator.BotService.UserTable.Edit", so the two can be translated differently.
            /// </summary>
            public static string Edit
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Edit");
                }
            }
            
            /// <summary>
            /// Delete and DeleteUser below are separate keys, so the short and long delete texts
            /// each need an entry.
            /// </summary>
            public static string Delete
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Delete");
                }
            }
            
            /// <summary>
            /// The error texts from here to ChangePasswordFail carry no error details, so any
            /// details must be added by the caller.
            /// </summary>
            public static string UpdatingLicenseSettingsError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UpdatingLicenseSettingsError");
                }
            }

            public static string IncorrectEmail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.IncorrectEmail");
                }
            }

            public static string RequestError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RequestError");
                }
            }

            public static string CreateConfirmationCodeLoginFail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CreateConfirmationCodeLoginFail");
                }
            }

            public static string ChangePasswordFail
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ChangePasswordFail");
                }
            }

            /// <summary>
            /// ProxySettingsWindowTitle is separate from Monitoring.ProxySetting, so the window
            /// title and the monitoring label are translated on their own.
            /// </summary>
            public static string ProxySettingsWindowTitle
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ProxySettingsWindowTitle");
                }
            }
            
            /// <summary>
            /// NotNecessary is a plain label. Nothing here marks a field as optional.
            /// </summary>
            public static string NotNecessary
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotNecessary");
                }
            }
            
            /// <summary>
            /// The user result messages from here to NotInvitedUsersMessage use a separate key for
            /// each outcome, and the caller picks which one to show.
            /// </summary>
            public static string NotRegisteredUsersMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotRegisteredUsersMessage");
                }
            }
            
            public static string NotInvitedUserMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotInvitedUserMessage");
                }
            }
            
            public static string NotDeletedUserMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotDeletedUserMessage");
                }
            }
            
            public static string NotEditedUserMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotEditedUserMessage");
                }
            }
            
            public static string UserSuccessfullyInvitedMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UserSuccessfullyInvitedMessage");
                }
            }
            
            public static string NotInvitedUsersMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotInvitedUsersMessage");
                }
            }
            
            /// <summary>
            /// NoMessengerSelectedError only returns text. No check that a messenger is selected
            /// takes place here.
            /// </summary>
            public static string NoMessengerSelectedError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NoMessengerSelectedError");
                }
            }
            
            public static string UserGroup
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UserGroup");
                }
            }
            
            public static string LogoutAccoutQuestion
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.LogoutAccoutQuestion");
                }
            }
            
            /// <summary>
            /// LoginInfo and RegistrationInfo are separate keys, so the two explanatory texts are
            /// translated on their own.
            /// </summary>
            public static string LoginInfo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.LoginInfo");
                }
            }
            
            public static string RegistrationInfo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RegistrationInfo");
                }
            }

            /// <summary>
            /// CommonSettings uses the compact layout; its lookup is the same as the spread-out
            /// getters around it.
            /// </summary>
            public static string CommonSettings {
                get {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CommonSettings");
                }
            }

            
            public static string DeleteUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.DeleteUser");
                }
            }
            
            /// <summary>
            /// SendInvite and UserTable.InviteAgain are separate keys, so the two invite texts can
            /// differ.
            /// </summary>
            public static string SendInvite
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.SendInvite");
                }
            }
            
            public static string UpdateUserList
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UpdateUserList");
                }
            }

            /// <summary>
            /// BeginRegistration, CreateConfirmationCode, CheckConfirmationCode, Authorization,
            /// ChangePassword and ChangeUserData are step names fetched one by one. Their order of
            /// use is set by the caller, not by this class.
            /// </summary>
            public static string BeginRegistration
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.BeginRegistration");
                }
            }
            
            public static string CreateConfirmationCode
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CreateConfirmationCode");
                }
            }

            public static string CheckConfirmationCode
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.CheckConfirmationCode");
                }
            }
            
            public static string Authorization
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.Authorization");
                }
            }
            
            public static string ChangePassword
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ChangePassword");
                }
            }
            
            public static string ChangeUserData
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.ChangeUserData");
                }
            }
            
            public static string AddingUser
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.AddingUser");
                }
            }
            
            /// <summary>
            /// RefreshSubscriptionParameters and UpdateSubscriptionParamsAndUserList are separate
            /// keys, so the single and combined refresh texts each need an entry.
            /// </summary>
            public static string RefreshSubscriptionParameters
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.RefreshSubscriptionParameters");
                }
            }
            
            public static string DoLogout
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.DoLogout");
                }
            }
            
            public static string UpdateSubscriptionParamsAndUserList
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UpdateSubscriptionParamsAndUserList");
                }
            }
            
            /// <summary>
            /// UsersListUpdateError and NotRegisteredUsersLicenseForbiddenMessage are fixed texts,
            /// with no reason or count attached by this code.
            /// </summary>
            public static string UsersListUpdateError
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.UsersListUpdateError");
                }
            }
            
            public static string NotRegisteredUsersLicenseForbiddenMessage
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.NotRegisteredUsersLicenseForbiddenMessage");
                }
            }
            
            /// <summary>
            /// EmptyConfirmationCode only returns text. Whether the code is empty is decided by the
            /// caller.
            /// </summary>
            public static string EmptyConfirmationCode
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.BotService.EmptyConfirmationCode");
                }
            }
            
            /// <summary>
            /// SubscribtionType is nested and not partial, so its keys have three levels,
            /// "Configurator.BotService.SubscribtionType.", and the class keeps that spelling. Only
            /// the three members declared here exist in it.
            /// </summary>
            public static class SubscribtionType
            {
                /// <summary>
                /// LicenceNotInstalled, Active and Suspended give the text for three states.
                /// Mapping an actual state to one of them happens outside these getters.
                /// </summary>
                public static string LicenceNotInstalled
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.SubscribtionType.LicenceNotInstalled");
                    }
                }
            
                public static string Active
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.SubscribtionType.Active");
                    }
                }
            
                public static string Suspended
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.SubscribtionType.Suspended");
                    }
                }
            }

            /// <summary>
            /// Monitoring is nested and not partial, and its keys start with
            /// "Configurator.BotService.Monitoring.". Its members with the same names as outer ones
            /// (AddUser, Info, Port) still read their own entries.
            /// </summary>
            public static class Monitoring
            {
                public static string MonitoringInfo
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.MonitoringInfo");
                    }
                }
                
                /// <summary>
                /// The key keeps the spelling "MonitiringNoCommunicationWarning", and the
                /// translation entry must match it exactly.
                /// </summary>
                public static string MonitiringNoCommunicationWarning
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.MonitiringNoCommunicationWarning");
                    }
                }
                
                /// <summary>
                /// MonitoringWarning and MonitoringInfo are separate from the no-communication
                /// warning, so each text has its own entry.
                /// </summary>
                public static string MonitoringWarning
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.MonitoringWarning");
                    }
                }
                
                /// <summary>
                /// This AddUser reads "Configurator.BotService.Monitoring.AddUser", not the outer
                /// BotService.AddUser key, so a caller must reach it as Monitoring.AddUser to get
                /// this text.
                /// </summary>
                public static string AddUser
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.AddUser");
                    }
                }

                /// <summary>
                /// Info here and UserTable.Info are separate keys, because the class prefixes
                /// differ.
                /// </summary>
                public static string Info
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.Info");
                    }
                }

                /// <summary>
                /// ProxySetting, User, Server and Port are labels for the monitoring group. No
                /// proxy values are stored or checked here.
                /// </summary>
                public static string ProxySetting
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.ProxySetting");
                    }
                }
                
                public static string User
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.User");
                    }
                }
                
                public static string Server
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.Server");
                    }
                }
                
                /// <summary>
                /// This Port is separate from ServersTab.Port, so changing the server-tab
                /// translation does not change this label.
                /// </summary>
                public static string Port
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.Monitoring.Port");
                    }
                }
            }
            
            public static partial class UserTable
            {
                /// <summary>
                /// UserTable is partial, so other files may add more table texts. Every key here
                /// starts with "Configurator.BotService.UserTable.".
                /// </summary>
                public static string Info
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.UserTable.Info");
                    }
                }
            
                /// <summary>
                /// A reference to UserTable.Edit reaches this key, while a plain Edit inside
                /// BotService reaches the outer one, so the qualifier decides which text is shown.
                /// </summary>
                public static string Edit
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.UserTable.Edit");
                    }
                }

                /// <summary>
                /// InviteAgain is the last table string here and follows the same single Translate
                /// pass-through as every other property.
                /// </summary>
                public static string InviteAgain
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.BotService.UserTable.InviteAgain");
                    }
                }
            }
        }
    }
}
