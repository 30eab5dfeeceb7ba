/*
 * Exposes translated interface text as read-only static properties, grouped in nested static
 * classes under Configurator. Each getter passes one fixed key to
 * LocalizationManager.Instance.Translate and returns the result unchanged. Nothing is stored here,
 * so every read does a fresh lookup against the shared LocalizationManager instance and reflects
 * whatever it answers at that moment. Each key is a literal string: "Configurator", then the chain
 * of nested class names, then the property name, joined with dots. The compiler never checks that
 * a key matches its property, so renaming a class or property leaves the key as written, and the
 * two must be kept in line by hand.
 */
namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Keys in this group start with "Configurator.StagesControl.". For example, reading
		/// StagesControl.CamerasStage calls Translate("Configurator.StagesControl.CamerasStage").
		/// None of these properties has a setter or backing field, so callers cannot assign them
		/// and no value is kept between reads. The order of declaration has no effect on lookup,
		/// because each getter carries its full key. To add an entry, declare a new property and
		/// spell its key from the same class path plus the new name.
		/// </summary>
		public static class StagesControl
		{
			/// <summary>
			/// Reading this twice makes two Translate calls. A caller that needs the text
			/// repeatedly, for example inside a loop, can read it once into a local to make a
			/// single lookup.
			/// </summary>
			public static string CamerasStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.CamerasStage"); } }
			public static string ServersStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.ServersStage"); } }
			public static string UsersGroupsStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.UsersGroupsStage"); } }
			public static string ViewsStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.ViewsStage"); } }
			public static string ApplySettingsPage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.ApplySettingsPage"); } }
			public static string PlansStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.PlansStage"); } }
			public static string OtherSettingsStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.OtherSettingsStage"); } }
			/// <summary>
			/// The key is "Configurator.StagesControl.Help". Any other property named Help
			/// elsewhere would get its own key through its class segment, so its text can differ
			/// from this one.
			/// </summary>
			public static string Help { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.Help"); } }
			public static string ArchiveMarksStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.ArchiveMarksStage"); } }
			/// <summary>
			/// The last entry in the group. Its key follows the same path rule as the others, and
			/// the getter adds no formatting or fallback of its own.
			/// </summary>
			public static string ProfilesSettingsStage { get { return LocalizationManager.Instance.Translate("Configurator.StagesControl.ProfilesSettingsStage"); } }
		}
		/// <summary>
		/// A group with a single member, whose key is "Configurator.StreamVideoOptions.Profile". A
		/// one-property class still adds its own segment to the key, so the key is not shortened to
		/// "Configurator.Profile".
		/// </summary>
		public static class StreamVideoOptions
		{
			public static string Profile { get { return LocalizationManager.Instance.Translate("Configurator.StreamVideoOptions.Profile"); } }
		}
		/// <summary>
		/// Keys in this group start with "Configurator.ToursControl.". Delete and DeletePreset
		/// share the word Delete but are separate keys. Translate receives the whole string, and
		/// these getters do no lookup by prefix or partial match, so the two can be translated
		/// independently.
		/// </summary>
		public static class ToursControl
		{
			public static string DefaultTimeUnits { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.DefaultTimeUnits"); } }
			public static string Delete { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.Delete"); } }
			public static string DeletePreset { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.DeletePreset"); } }
			public static string MoveDown { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.MoveDown"); } }
			public static string MoveUp { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.MoveUp"); } }
			/// <summary>
			/// The getter returns Translate's result exactly as received. It does no substitution,
			/// trimming or numbering, so any change to the text for a new entry is up to the
			/// caller.
			/// </summary>
			public static string NewTourDefaultName { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.NewTourDefaultName"); } }
			/// <summary>
			/// The key is "Configurator.ToursControl.PresetNumber". Like every getter here, it
			/// takes no arguments, so nothing such as a number is passed into the lookup.
			/// </summary>
			public static string PresetNumber { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.PresetNumber"); } }
			public static string Rename { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.Rename"); } }
			public static string StayingInterval { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.StayingInterval"); } }
			public static string Header { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.Header"); } }
			public static string PresetActions { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.PresetActions"); } }
			/// <summary>
			/// The key is "Configurator.ToursControl.ValueIsNotSpecified". The getter does nothing
			/// else, so it has the same cost as any other entry in the group.
			/// </summary>
			public static string ValueIsNotSpecified { get { return LocalizationManager.Instance.Translate("Configurator.ToursControl.ValueIsNotSpecified"); } }
		}
		/// <summary>
		/// A single-entry group whose only key is
		/// "Configurator.UnblockServerWindow.UnblockServerQuestion". The class name appears in full
		/// as the second key segment.
		/// </summary>
		public static class UnblockServerWindow
		{
			public static string UnblockServerQuestion { get { return LocalizationManager.Instance.Translate("Configurator.UnblockServerWindow.UnblockServerQuestion"); } }
		}
		/// <summary>
		/// Keys in this group repeat the class name exactly as declared, for example
		/// "Configurator.UpnpIpAdressChangerWnd.WrongMaskEntered". Renaming the class or a property
		/// alone leaves every key as written, so the literals have to be edited together with the
		/// names.
		/// </summary>
		public static class UpnpIpAdressChangerWnd
		{
			/// <summary>
			/// The key is "Configurator.UpnpIpAdressChangerWnd.IPAdressGettingError". The property
			/// name is used exactly as declared, with the same spelling and casing.
			/// </summary>
			public static string IPAdressGettingError { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.IPAdressGettingError"); } }
			public static string WrongIpAdressEntered { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.WrongIpAdressEntered"); } }
			public static string WrongMaskEntered { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.WrongMaskEntered"); } }
			public static string WrongGatewayEntered { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.WrongGatewayEntered"); } }
			/// <summary>
			/// NetworkSettingsChanged and NetworkSettingsChangeError differ only in their last
			/// word, and each has its own key. Mixing up the two property names would show the
			/// other message, and nothing in the code would catch it.
			/// </summary>
			public static string NetworkSettingsChanged { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.NetworkSettingsChanged"); } }
			public static string NetworkSettingsChangeError { get { return LocalizationManager.Instance.Translate("Configurator.UpnpIpAdressChangerWnd.NetworkSettingsChangeError"); } }
		}
		/// <summary>
		/// Keys in this group start with "Configurator.VideoFrameViewer.". The two members,
		/// FrameRateUnit and BitRateUnit, are plain lookups. They do no unit conversion and hold no
		/// numeric value.
		/// </summary>
		public static class VideoFrameViewer
		{
			public static string FrameRateUnit { get { return LocalizationManager.Instance.Translate("Configurator.VideoFrameViewer.FrameRateUnit"); } }
			public static string BitRateUnit { get { return LocalizationManager.Instance.Translate("Configurator.VideoFrameViewer.BitRateUnit"); } }
		}
		/// <summary>
		/// Keys in this group start with "Configurator.WizardChannelsPage.". ChannelsLicenceLimits
		/// and ServerLicenceLimits are separate keys, even though their names share the
		/// LicenceLimits ending.
		/// </summary>
		public static class WizardChannelsPage
		{
			public static string ChannelSettings { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.ChannelSettings"); } }
			public static string ChannelsLicenceLimits { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.ChannelsLicenceLimits"); } }
			public static string EmptyManufacturerField { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.EmptyManufacturerField"); } }
			public static string EmptyStreamFormat { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.EmptyStreamFormat"); } }
			/// <summary>
			/// The key is "Configurator.WizardChannelsPage.NewChannelDefaultName". It is a
			/// different key from ToursControl.NewTourDefaultName and
			/// WizardServersPage.NewServerDefaultName, so each default name is translated
			/// separately.
			/// </summary>
			public static string NewChannelDefaultName { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.NewChannelDefaultName"); } }
			public static string ServerLicenceLimits { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.ServerLicenceLimits"); } }
			/// <summary>
			/// The key is "Configurator.WizardChannelsPage.ZeroChannelsCount". The getter returns
			/// text only and does no counting of its own.
			/// </summary>
			public static string ZeroChannelsCount { get { return LocalizationManager.Instance.Translate("Configurator.WizardChannelsPage.ZeroChannelsCount"); } }
		}
		/// <summary>
		/// Keys in this group start with "Configurator.WizardServersPage.". The four members follow
		/// the same rule as every other group here: a fixed key, a fresh lookup on each read, and
		/// no cached value.
		/// </summary>
		public static class WizardServersPage
		{
			public static string BindServerConfirm { get { return LocalizationManager.Instance.Translate("Configurator.WizardServersPage.BindServerConfirm"); } }
			public static string NewServerDefaultName { get { return LocalizationManager.Instance.Translate("Configurator.WizardServersPage.NewServerDefaultName"); } }
			public static string ServerChoose { get { return LocalizationManager.Instance.Translate("Configurator.WizardServersPage.ServerChoose"); } }
			public static string ServerMustBeConnected { get { return LocalizationManager.Instance.Translate("Configurator.WizardServersPage.ServerMustBeConnected"); } }
		}
		/// <summary>
		/// This class declares no properties of its own, only three nested classes. Every key under
		/// it therefore has four segments. For example, SelectDomainUserWindow.Title maps to
		/// "Configurator.ActiveDirectory.SelectDomainUserWindow.Title".
		/// </summary>
		public static class ActiveDirectory
		{
			/// <summary>
			/// Keys in this group start with
			/// "Configurator.ActiveDirectory.SelectDomainUserWindow.". The three
			/// FailedToLoadAdUsers entries end with UnknownError, WrongCredentials and
			/// ServerUnavailable. Each is a separate key, so each case gets its own text.
			/// </summary>
			public static class SelectDomainUserWindow
			{
				public static string Title { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.Title"); } }
				public static string FailedToLoadAdUsersUnknownError { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.FailedToLoadAdUsersUnknownError"); } }
				/// <summary>
				/// OK and Cancel also appear in EnterUserCredentialsDialog, and each pair resolves
				/// to its own key through the class segment. Callers must name the class, for
				/// example ActiveDirectory.SelectDomainUserWindow.OK. Inside one class, the two
				/// names are separate keys as well.
				/// </summary>
				public static string OK { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.OK"); } }
				public static string Cancel { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.Cancel"); } }
				public static string FailedToLoadAdUsersWrongCredentials { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.FailedToLoadAdUsersWrongCredentials"); } }
				public static string FailedToLoadAdUsersServerUnavailable { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.FailedToLoadAdUsersServerUnavailable"); } }
				public static string SelectAll { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.SelectAll"); } }
				public static string Unselect { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.Unselect"); } }
				public static string StartSearch { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.StartSearch"); } }
				public static string SearchObjectType { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.SearchObjectType"); } }
				/// <summary>
				/// UserObjectType and GroupObjectType are separate keys, as are UserIconTooltip and
				/// GroupIconTooltip. Each getter returns text only and does not check any object's
				/// type.
				/// </summary>
				public static string UserObjectType { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.UserObjectType"); } }
				public static string GroupObjectType { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.GroupObjectType"); } }
				public static string ObjectTypeColumn { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.ObjectTypeColumn"); } }
				public static string UserIconTooltip { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.UserIconTooltip"); } }
				public static string GroupIconTooltip { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.GroupIconTooltip"); } }
				public static string ADUserSearch { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SelectDomainUserWindow.ADUserSearch"); } }
			}
			/// <summary>
			/// Keys in this group start with
			/// "Configurator.ActiveDirectory.EnterUserCredentialsDialog.". The getter named
			/// Password only looks up display text under that key, and no credential value passes
			/// through this class.
			/// </summary>
			public static class EnterUserCredentialsDialog
			{
				public static string Title { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.Title"); } }
				public static string EnterCredentials { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.EnterCredentials"); } }
				public static string Username { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.Username"); } }
				public static string Password { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.Password"); } }
				/// <summary>
				/// The key is "Configurator.ActiveDirectory.EnterUserCredentialsDialog.OK". It is
				/// not the same as the SelectDomainUserWindow.OK key, because the class segment
				/// differs.
				/// </summary>
				public static string OK { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.OK"); } }
				public static string Cancel { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.Cancel"); } }
				/// <summary>
				/// The key is
				/// "Configurator.ActiveDirectory.EnterUserCredentialsDialog.UsernameToolTip". It is
				/// separate from the Username key, so the label and the tooltip can be translated
				/// independently.
				/// </summary>
				public static string UsernameToolTip { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.EnterUserCredentialsDialog.UsernameToolTip"); } }
			}
			/// <summary>
			/// Keys in this group start with "Configurator.ActiveDirectory.SearchSettingsControl.".
			/// Name, Description and Filter are ordinary static properties here, and each one
			/// returns only the translation of its own key.
			/// </summary>
			public static class SearchSettingsControl
			{
				public static string Name { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SearchSettingsControl.Name"); } }
				public static string Description { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SearchSettingsControl.Description"); } }
				public static string Filter { get { return LocalizationManager.Instance.Translate("Configurator.ActiveDirectory.SearchSettingsControl.Filter"); } }
			}
		}
		/// <summary>
		/// Keys in this group start with "Configurator.ArchiveMarksConfigEditor.". The entries
		/// ending in Hint and the SaveCategoryButton entry are separate keys. The getters do not
		/// group or relate them in any way.
		/// </summary>
		public static class ArchiveMarksConfigEditor
		{
			public static string AddCategoryButtonHint { get { return LocalizationManager.Instance.Translate("Configurator.ArchiveMarksConfigEditor.AddCategoryButtonHint"); } }
			public static string SaveCategoryButton { get { return LocalizationManager.Instance.Translate("Configurator.ArchiveMarksConfigEditor.SaveCategoryButton"); } }
			public static string RemoveCategoryButtonHint { get { return LocalizationManager.Instance.Translate("Configurator.ArchiveMarksConfigEditor.RemoveCategoryButtonHint"); } }
			public static string ArchiveMarksTitle { get { return LocalizationManager.Instance.Translate("Configurator.ArchiveMarksConfigEditor.ArchiveMarksTitle"); } }
			/// <summary>
			/// The key is
			/// "Configurator.ArchiveMarksConfigEditor.EditingOfDefaultCategoriesForbiddenHint". The
			/// getter returns text only and enforces nothing about categories.
			/// </summary>
			public static string EditingOfDefaultCategoriesForbiddenHint { get { return LocalizationManager.Instance.Translate("Configurator.ArchiveMarksConfigEditor.EditingOfDefaultCategoriesForbiddenHint"); } }
		}
		/// <summary>
		/// This group has both its own properties and nested classes. Its own keys have three
		/// segments, for example "Configurator.CamDiagnostic.PacketLostCountName". Keys in the
		/// nested classes have four, for example
		/// "Configurator.CamDiagnostic.ConnectionStatus.Connected".
		/// </summary>
		public static class CamDiagnostic
		{
			/// <summary>
			/// The entries come in Name and Tip pairs that share a stem, such as
			/// IcmpAvgReplyTimeName and IcmpAvgReplyTimeTip. Each half is its own key, and nothing
			/// links the two, so adding a pair means adding two properties with two matching
			/// literals.
			/// </summary>
			public static string IcmpAvgReplyTimeName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpAvgReplyTimeName"); } }
			public static string IcmpAvgReplyTimeTip { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpAvgReplyTimeTip"); } }
			public static string IcmpMaxReplyTimeName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpMaxReplyTimeName"); } }
			public static string IcmpMaxReplyTimeTip { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpMaxReplyTimeTip"); } }
			public static string IcmpPacketLostPercentageName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpPacketLostPercentageName"); } }
			public static string IcmpPacketLostPercentageTip { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.IcmpPacketLostPercentageTip"); } }
			public static string PacketLostCountName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.PacketLostCountName"); } }
			public static string PacketLostCountTip { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.PacketLostCountTip"); } }
			/// <summary>
			/// ConnectionAttemptTryingName and ConnectionAttemptName are separate keys. Both look
			/// up plain text and take no arguments.
			/// </summary>
			public static string ConnectionAttemptTryingName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionAttemptTryingName"); } }
			public static string ConnectionAttemptName { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionAttemptName"); } }
			/// <summary>
			/// The key is "Configurator.CamDiagnostic.UnavaliablePortsFound", spelled exactly as
			/// the property is named. The getter returns the text unchanged and does nothing else.
			/// </summary>
			public static string UnavaliablePortsFound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.UnavaliablePortsFound"); } }
			/// <summary>
			/// Keys in this group start with "Configurator.CamDiagnostic.ConnectionStatus.". The
			/// class holds only text for each status name. It has no mapping from any status value
			/// to these strings.
			/// </summary>
			public static class ConnectionStatus
			{
				public static string Connecting { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.Connecting"); } }
				public static string Connected { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.Connected"); } }
				public static string AuthorizedError { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.AuthorizedError"); } }
				public static string ReceivingFramesError { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.ReceivingFramesError"); } }
				public static string UnknownError { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.UnknownError"); } }
				/// <summary>
				/// The key is "Configurator.CamDiagnostic.ConnectionStatus.PortUnavailableError".
				/// It is separate from the outer CamDiagnostic.UnavaliablePortsFound key, so each
				/// is translated on its own.
				/// </summary>
				public static string PortUnavailableError { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.PortUnavailableError"); } }
				public static string DeviceUnavailable { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.ConnectionStatus.DeviceUnavailable"); } }
			}
			/// <summary>
			/// Keys in this group start with "Configurator.CamDiagnostic.LogVisualizer.". The three
			/// UnknownErrorAdvice entries differ only in their first word, so each resolves to a
			/// different key.
			/// </summary>
			public static class LogVisualizer
			{
				public static string NextConnectionWillBeAdvice { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.LogVisualizer.NextConnectionWillBeAdvice"); } }
				public static string ReceivingDataUnknownErrorAdvice { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.LogVisualizer.ReceivingDataUnknownErrorAdvice"); } }
				public static string ConnectionUnknownErrorAdvice { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.LogVisualizer.ConnectionUnknownErrorAdvice"); } }
				public static string ReceivingAudioDataUnknownErrorAdvice { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.LogVisualizer.ReceivingAudioDataUnknownErrorAdvice"); } }
			}
			/// <summary>
			/// Keys in this group start with "Configurator.CamDiagnostic.StreamTypeNames.". There
			/// are eleven entries, each a plain lookup. The declaration order does not match the
			/// Second and Third numbering, and it has no effect on the keys.
			/// </summary>
			public static class StreamTypeNames
			{
				public static string MainVideo { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.MainVideo"); } }
				public static string MainSound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.MainSound"); } }
				public static string AlternativeVideo { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.AlternativeVideo"); } }
				public static string AlternativeSound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.AlternativeSound"); } }
				public static string MotionDetector { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.MotionDetector"); } }
				public static string OutputSound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.OutputSound"); } }
				public static string Alarm { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.Alarm"); } }
				/// <summary>
				/// SecondAlternativeSound, ThirdAlternativeSound and AlternativeSound are three
				/// separate keys. The getters do no numbering, so a Fourth entry would need a new
				/// property and key of its own.
				/// </summary>
				public static string SecondAlternativeSound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.SecondAlternativeSound"); } }
				public static string ThirdAlternativeSound { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.ThirdAlternativeSound"); } }
				public static string SecondAlternativeVideo { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.SecondAlternativeVideo"); } }
				public static string ThirdAlternativeVideo { get { return LocalizationManager.Instance.Translate("Configurator.CamDiagnostic.StreamTypeNames.ThirdAlternativeVideo"); } }
			}
		}
		public static partial class ConfigStorage
		{
			/// <summary>
			/// Keys in this group start with "Configurator.ConfigStorage.", for example
			/// "Configurator.ConfigStorage.AdaptersList". It is the largest group here, and its
			/// entries follow the same rule as the rest: one fixed literal key per property and a
			/// fresh Translate call on every read.
			/// </summary>
			public static string AdaptersList { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AdaptersList"); } }
			public static string WrongHost { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WrongHost"); } }
			public static string ConnectedServer { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConnectedServer"); } }
			public static string CurrentHost { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CurrentHost"); } }
			public static string NewHost { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NewHost"); } }
			public static string ChooseHost { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChooseHost"); } }
			/// <summary>
			/// Back and Next here are separate from Back2 and Next2 further down. The suffix is
			/// part of each key, for example "Configurator.ConfigStorage.Next2", so the paired
			/// entries can carry different text.
			/// </summary>
			public static string Back { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Back"); } }
			public static string Next { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Next"); } }
			public static string AboutMainServer { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AboutMainServer"); } }
			public static string MainServerOff { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerOff"); } }
			public static string MainServerOffDescr { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerOffDescr"); } }
			/// <summary>
			/// The key is "Configurator.ConfigStorage.TryConnectAgain". It is separate from
			/// TryConnectAgainButton near the end of the group, so the two lookups can return
			/// different text.
			/// </summary>
			public static string TryConnectAgain { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.TryConnectAgain"); } }
			public static string Recommended { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Recommended"); } }
			public static string ChangeMainServerUrl { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChangeMainServerUrl"); } }
			public static string ChangeMainServerUrlOption { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChangeMainServerUrlOption"); } }
			public static string MainCurrentMain { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainCurrentMain"); } }
			public static string MainCurrentMainWaring { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainCurrentMainWaring"); } }
			/// <summary>
			/// The key is "Configurator.ConfigStorage.Next2". Translate receives it unchanged, and
			/// nothing in the getter relates it to the Next key.
			/// </summary>
			public static string Next2 { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Next2"); } }
			public static string EditCurrentServerUrlHeader { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EditCurrentServerUrlHeader"); } }
			public static string EditCurrentServerUrl { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EditCurrentServerUrl"); } }
			public static string TrymakeCurrentMainQuest { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.TrymakeCurrentMainQuest"); } }
			public static string SuccessTryConnect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SuccessTryConnect"); } }
			public static string SuccessMainServerIsOn { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SuccessMainServerIsOn"); } }
			public static string FailMainIsOff { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.FailMainIsOff"); } }
			public static string NewMainAddress { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NewMainAddress"); } }
			public static string Back2 { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Back2"); } }
			public static string AutoSearch { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AutoSearch"); } }
			/// <summary>
			/// Port2, Address2 and NewPort2 each keep the 2 in their keys. Their keys exist only in
			/// these suffixed forms.
			/// </summary>
			public static string Port2 { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Port2"); } }
			public static string Address2 { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Address2"); } }
			public static string PickAddress { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.PickAddress"); } }
			public static string ActualAddress { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ActualAddress"); } }
			public static string ActualizationHeader { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ActualizationHeader"); } }
			public static string Actualization { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Actualization"); } }
			public static string ConnectToserver { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConnectToserver"); } }
			public static string UserType { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UserType"); } }
			public static string HideParametrs { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.HideParametrs"); } }
			public static string ShowParametrs { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ShowParametrs"); } }
			public static string Connect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Connect"); } }
			public static string Server { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Server"); } }
			public static string DoIt { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.DoIt"); } }
			/// <summary>
			/// The key is "Configurator.ConfigStorage.Cancel". It is distinct from the two
			/// ActiveDirectory Cancel keys because the class segment differs.
			/// </summary>
			public static string Cancel { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Cancel"); } }
			/// <summary>
			/// The key ends in "Ok", as the property is named, and differs in text from the "OK"
			/// segment used in the ActiveDirectory classes.
			/// </summary>
			public static string Ok { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Ok"); } }
			public static string UserTypeMc { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UserTypeMc"); } }
			public static string FailUnbind { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.FailUnbind"); } }
			public static string SuccessConfWillBeRestart { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SuccessConfWillBeRestart"); } }
			public static string Sure { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Sure"); } }
			public static string Attention { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Attention"); } }
			public static string Refuse { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Refuse"); } }
			public static string InputNewPortLabel { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.InputNewPortLabel"); } }
			public static string NewPort2 { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NewPort2"); } }
			/// <summary>
			/// The key is "Configurator.ConfigStorage.EnterCorrectPort". The getter returns message
			/// text only and does not check any port value.
			/// </summary>
			public static string EnterCorrectPort { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EnterCorrectPort"); } }
			public static string CantFindServer { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantFindServer"); } }
			public static string NeedChangeLocalIp { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NeedChangeLocalIp"); } }
			public static string ServerLost { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerLost"); } }
			public static string ServerAddress { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerAddress"); } }
			/// <summary>
			/// EhkDisconnect, EhkCorrupt and EhkIsDisconnect are three separate keys. EhkDisconnect
			/// and EhkIsDisconnect differ only by "Is", so choosing the wrong property name returns
			/// the other text.
			/// </summary>
			public static string EhkDisconnect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EhkDisconnect"); } }
			public static string EhkCorrupt { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EhkCorrupt"); } }
			public static string WrongConfVersion { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WrongConfVersion"); } }
			public static string BindSystemHeader { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.BindSystemHeader"); } }
			public static string AddSystem { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AddSystem"); } }
			public static string SystemAddress { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SystemAddress"); } }
			public static string WrongAuth { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WrongAuth"); } }
			public static string WrongLicense { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WrongLicense"); } }
			public static string DontMatchesLicenseTypes { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.DontMatchesLicenseTypes"); } }
			public static string EhkIsDisconnect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EhkIsDisconnect"); } }
			public static string WrongNewServerUrl { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WrongNewServerUrl"); } }
			public static string SameServerExist { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SameServerExist"); } }
			/// <summary>
			/// WholeSystemQuest and OneServerQuest are separate keys. Each getter returns its
			/// translated text and takes no part in any choice between them.
			/// </summary>
			public static string WholeSystemQuest { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.WholeSystemQuest"); } }
			public static string OneServerQuest { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.OneServerQuest"); } }
			public static string NoSystem { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NoSystem"); } }
			public static string OneOfTwoIsDisconnect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.OneOfTwoIsDisconnect"); } }
			public static string IpDontMatch { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.IpDontMatch"); } }
			public static string ServerSettingsDisconnect { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerSettingsDisconnect"); } }
			/// <summary>
			/// The entries from here to the end of the group all begin with Button or end with
			/// Button. Each one is a fixed key, like the others.
			/// </summary>
			public static string TryConnectAgainButton { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.TryConnectAgainButton"); } }
			public static string ButtonAddServer { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ButtonAddServer"); } }
			public static string ButtonUnbindServer { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ButtonUnbindServer"); } }
			public static string ButtonMaikMain { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ButtonMaikMain"); } }
			/// <summary>
			/// The last entry in the file. Its key is "Configurator.ConfigStorage.ButtonChangeIp",
			/// and a new entry added after it needs its own literal key built by the same path
			/// rule.
			/// </summary>
			public static string ButtonChangeIp { get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ButtonChangeIp"); } }
		}
	}
}
