/*
 * Supplies user-interface text for the storage configuration, connection status, monitoring and
 * server update screens as read-only static string properties grouped in nested classes under
 * Configurator. No getter builds text itself: each passes a fixed dotted key, made of the class
 * path and the property name, to LocalizationManager.Instance.Translate and returns whatever that
 * call gives back. Nothing is stored or cached here, so every read performs a fresh lookup against
 * the manager's state at that moment. The classes keep no state of their own and need no call
 * order; every property depends on LocalizationManager.Instance being usable whenever it is read.
 */
namespace Localization.Strings
{
	public static partial class Configurator
	{
		public static partial class ConfigStorage
		{
			/// <summary>
			/// Traced example of the key pattern used throughout ConfigStorage: this getter sends
			/// "Configurator.ConfigStorage.ButtonChangePort", which is the outer class, this nested
			/// class and the property name joined by dots. Adding an entry means adding both a
			/// property and a key that Translate can resolve, spelled the same way.
			/// </summary>
			public static string ButtonChangePort
			{
				// LocalizationManager.Instance is read again on every access rather than captured
				// once, so whatever instance the manager exposes at call time is the one asked to
				// translate.
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ButtonChangePort"); }
			}

			/// <summary>
			/// The key is a string literal, not produced with nameof, so renaming this property
			/// leaves the key untouched; the lookup follows the literal's spelling, not the
			/// property name. Keep the two in step by hand when either changes.
			/// </summary>
			public static string SearchMainSerer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SearchMainSerer"); }
			}

			/// <summary>
			/// The trailing 2 exists only inside the key string; it is not an index or argument,
			/// and this getter shares nothing with SearchMainSerer beyond the common prefix.
			/// </summary>
			public static string SearchMainSerer2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SearchMainSerer2"); }
			}

			public static string MainMake
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainMake"); }
			}

			/// <summary>
			/// Like every getter here, this one has no parameters, so Translate receives only the
			/// key and any placeholders in the returned text are left for the caller to fill.
			/// </summary>
			public static string MainMake2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainMake2"); }
			}

			/// <summary>
			/// Returns label text only; no server name is held or produced by this property.
			/// </summary>
			public static string NewServerName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NewServerName"); }
			}

			public static string ClientName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ClientName"); }
			}

			public static string ConfName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConfName"); }
			}

			/// <summary>
			/// Two reads of this property make two Translate calls; a caller that needs the same
			/// text before and after a language switch should keep the first result.
			/// </summary>
			public static string StandNameClose
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.StandNameClose"); }
			}

			public static string ServerNameClose
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerNameClose"); }
			}

			public static string AutoSearchHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AutoSearchHeader"); }
			}

			public static string SearchHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SearchHeader"); }
			}

			/// <summary>
			/// There is no setter, so translated text cannot be replaced through this class;
			/// changing what appears on screen means changing what Translate returns for this key.
			/// </summary>
			public static string ServerIsMainTb
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerIsMainTb"); }
			}

			/// <summary>
			/// Message lookups such as this one carry no condition: the getter always asks for the
			/// same key, and deciding when the message applies is left to the code that reads it.
			/// </summary>
			public static string CantChangePortMainServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantChangePortMainServer"); }
			}

			public static string UpdateToConfigure
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UpdateToConfigure"); }
			}

			public static string TryFixName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.TryFixName"); }
			}

			/// <summary>
			/// The literal copies the property's capitalization exactly, including the uppercase O;
			/// edits to either the name or the key must preserve the match used by the translation
			/// entry.
			/// </summary>
			public static string ErrorGuiLOcalHost
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorGuiLOcalHost"); }
			}

			public static string ErrorCheckUser
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorCheckUser"); }
			}

			/// <summary>
			/// Use the name as it stands; the key repeats it verbatim after the ConfigStorage
			/// prefix.
			/// </summary>
			public static string ClosingNvr
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ClosingNvr"); }
			}

			public static string AuthFor
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AuthFor"); }
			}

			/// <summary>
			/// Error texts are fetched the same way as labels; nothing in the getter distinguishes
			/// an error message from any other string.
			/// </summary>
			public static string ErrorMakeMainFail
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorMakeMainFail"); }
			}

			public static string BindableAddressGui
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.BindableAddressGui"); }
			}

			/// <summary>
			/// MainServerOff3 and MainServerOff4 have no lower-numbered siblings in this class; the
			/// numbers are just part of their keys and imply no ordering or lookup by index.
			/// </summary>
			public static string MainServerOff3
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerOff3"); }
			}

			public static string MainServerOff4
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerOff4"); }
			}

			/// <summary>
			/// The trailing 1 belongs to the key only; no later numbered variant is declared
			/// alongside it here.
			/// </summary>
			public static string SuccessConfWillBeRestart1
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SuccessConfWillBeRestart1"); }
			}

			public static string ChangesForOfflineServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChangesForOfflineServer"); }
			}

			public static string ConnectingToServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConnectingToServer"); }
			}

			/// <summary>
			/// ServerStatusGui and ServerStorageStatusGui are independent keys; changing one
			/// translation leaves the other untouched.
			/// </summary>
			public static string ServerStatusGui
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerStatusGui"); }
			}

			public static string ServerStorageStatusGui
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerStorageStatusGui"); }
			}

			/// <summary>
			/// The property name and the key literal share the same spelling, so both must be
			/// updated together if either is changed.
			/// </summary>
			public static string CantFixDisconncted
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantFixDisconncted"); }
			}

			public static string NeedUpdateToConfigure
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NeedUpdateToConfigure"); }
			}

			public static string CantDetachMainServerGui
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui"); }
			}

			public static string FailFixServerAddress
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.FailFixServerAddress"); }
			}

			public static string SuccessChangeAddress
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.SuccessChangeAddress"); }
			}

			/// <summary>
			/// VersionsWrongConf and VersionsWrongConfServ differ only by the suffix, which
			/// produces two distinct keys and thus two separately translated strings.
			/// </summary>
			public static string VersionsWrongConf
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.VersionsWrongConf"); }
			}

			public static string VersionsWrongConfServ
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.VersionsWrongConfServ"); }
			}

			public static string ServerSettingsDisconnectWithoutUrl
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ServerSettingsDisconnectWithoutUrl"); }
			}

			/// <summary>
			/// CantDetachMainServerGui2 through CantDetachMainServerGui6 continue the key started
			/// by CantDetachMainServerGui above; each is a separate lookup, so the sequence can be
			/// extended or shortened without touching the others, provided the translation keys
			/// follow.
			/// </summary>
			public static string CantDetachMainServerGui2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui2"); }
			}

			public static string CantDetachMainServerGui3
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui3"); }
			}

			public static string CantDetachMainServerGui4
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui4"); }
			}

			public static string CantDetachMainServerGui5
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui5"); }
			}

			/// <summary>
			/// Last of the numbered CantDetachMainServerGui run; its key ends in 6, matching the
			/// property name.
			/// </summary>
			public static string CantDetachMainServerGui6
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CantDetachMainServerGui6"); }
			}

			public static string ThereAreRedefinedChannelBindings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ThereAreRedefinedChannelBindings"); }
			}

			public static string UnbindingServerUnavailable
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UnbindingServerUnavailable"); }
			}

			/// <summary>
			/// UpdateLicenseName and UpdateLicenseTooltipText are fetched separately, so a caller
			/// pairing a label with its tooltip reads two properties and triggers two lookups.
			/// </summary>
			public static string UpdateLicenseName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UpdateLicenseName"); }
			}

			public static string UpdateLicenseTooltipText
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UpdateLicenseTooltipText"); }
			}

			/// <summary>
			/// The 2 suffix on ChangeIpHeader2 and ChangeIpTitle2 is part of each key; no
			/// unnumbered ChangeIpHeader or ChangeIpTitle is declared in this class.
			/// </summary>
			public static string ChangeIpHeader2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChangeIpHeader2"); }
			}

			public static string ChangeIpTitle2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ChangeIpTitle2"); }
			}

			public static string NeedRestartConfByChangeIp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NeedRestartConfByChangeIp"); }
			}

			public static string IpAddressesAdapters
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.IpAddressesAdapters"); }
			}

			/// <summary>
			/// Returns only the caption text; the actual status value is not read or formatted by
			/// this getter.
			/// </summary>
			public static string CurrentStorageStatus
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CurrentStorageStatus"); }
			}

			/// <summary>
			/// Use the name as it stands; the key is Configurator.ConfigStorage.EhkIsCorruptedQuest
			/// with no other transformation.
			/// </summary>
			public static string EhkIsCorruptedQuest
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.EhkIsCorruptedQuest"); }
			}

			public static string ConfigureSelectedServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConfigureSelectedServer"); }
			}

			public static string AddingServerIncorrectLicense
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.AddingServerIncorrectLicense"); }
			}

			public static string ProbableSure
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ProbableSure"); }
			}

			public static string ErrorWrongProductTypes
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorWrongProductTypes"); }
			}

			/// <summary>
			/// Each getter returns the result of Translate directly with no fallback, trimming or
			/// null handling of its own, so callers receive exactly what the manager returns.
			/// </summary>
			public static string OpenEmptyConfigurator
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.OpenEmptyConfigurator"); }
			}

			public static string ErrorOpenConfigFile
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorOpenConfigFile"); }
			}

			public static string ErrorMainIsUnavailable
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorMainIsUnavailable"); }
			}

			public static string ErrorNeedChangeIpFirst
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ErrorNeedChangeIpFirst"); }
			}

			public static string MainIsUnavailableGui
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainIsUnavailableGui"); }
			}

			/// <summary>
			/// Declaration order within the class has no effect on lookups, because each key is
			/// spelled out in full rather than derived from position.
			/// </summary>
			public static string MainCurrentMainButton
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainCurrentMainButton"); }
			}

			public static string MainServerLicenceOff
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerLicenceOff"); }
			}

			public static string MainServerLicenceOffDescr
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerLicenceOffDescr"); }
			}

			public static string MainServerAddLicence
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerAddLicence"); }
			}

			/// <summary>
			/// The key repeats the property name's spelling letter for letter, so a corrected name
			/// would also need a corrected key and translation entry to keep resolving.
			/// </summary>
			public static string MainServeerAddLicenceDescription
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServeerAddLicenceDescription"); }
			}

			public static string UserTypeHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.UserTypeHeader"); }
			}

			/// <summary>
			/// Text1 through Text15 form a numbered run of keys; Text16 is declared further down,
			/// after the two tooltip properties, but since every lookup uses its own literal key,
			/// that placement changes nothing.
			/// </summary>
			public static string Text1
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text1"); }
			}

			public static string Text2
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text2"); }
			}

			public static string Text3
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text3"); }
			}

			public static string Text4
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text4"); }
			}

			public static string Text5
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text5"); }
			}

			public static string Text6
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text6"); }
			}

			public static string Text7
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text7"); }
			}

			public static string Text8
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text8"); }
			}

			/// <summary>
			/// Like its neighbours, this numbered entry is reached only by its exact name; code
			/// cannot iterate the Text series through this class, as no collection or indexer is
			/// provided.
			/// </summary>
			public static string Text9
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text9"); }
			}

			public static string Text10
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text10"); }
			}

			public static string Text11
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text11"); }
			}

			public static string Text12
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text12"); }
			}

			public static string Text13
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text13"); }
			}

			public static string Text14
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text14"); }
			}

			public static string Text15
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text15"); }
			}

			/// <summary>
			/// ExpandAllTooltip and CollapseAllTooltip sit between Text15 and Text16 without
			/// affecting either key.
			/// </summary>
			public static string ExpandAllTooltip
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ExpandAllTooltip"); }
			}

			public static string CollapseAllTooltip
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CollapseAllTooltip"); }
			}

			/// <summary>
			/// Continues the numbered Text series; its key ends in 16.
			/// </summary>
			public static string Text16
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.Text16"); }
			}

			public static string MainServerIsNotAvailable
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.MainServerIsNotAvailable"); }
			}

			public static string ConfigIsNotActual
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConfigIsNotActual"); }
			}

			/// <summary>
			/// Long descriptive names like this one are used verbatim as the final key segment, so
			/// the key is as long as the name.
			/// </summary>
			public static string CanDetachServerWithRegularAndReservedChannels
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CanDetachServerWithRegularAndReservedChannels"); }
			}

			public static string ConfigureSelectedServerHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ConfigureSelectedServerHelp"); }
			}

			public static string ProductTypeDoesntMatchWhileMakeServermain
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.ProductTypeDoesntMatchWhileMakeServermain"); }
			}

			/// <summary>
			/// NameOfClientUltra and NameOfConfUltra are distinct from ClientName and ConfName
			/// above; each pair resolves through its own key.
			/// </summary>
			public static string NameOfClientUltra
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NameOfClientUltra"); }
			}

			public static string NameOfConfUltra
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.NameOfConfUltra"); }
			}

			public static string CanDetachServerWithNetworkLicense
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.CanDetachServerWithNetworkLicense"); }
			}

			public static string DifferentLicenseParamsError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.DifferentLicenseParamsError"); }
			}

			public static string DifferentProductTypesError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.DifferentProductTypesError"); }
			}

			/// <summary>
			/// Returns fixed text; any channel identifiers the message refers to are not supplied
			/// by this getter.
			/// </summary>
			public static string FoundChannelsWithSameIds
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.FoundChannelsWithSameIds"); }
			}

			/// <summary>
			/// A separate lookup like the rest; the getter joins nothing itself, and any combining
			/// with other strings happens in the caller.
			/// </summary>
			public static string And
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConfigStorage.And"); }
			}
		}

		/// <summary>
		/// Not marked partial, unlike ConfigStorage and ServerUpdate, so every member of this class
		/// must live in this single declaration; its keys all use the prefix
		/// Configurator.ConnectionStatusView.
		/// </summary>
		public static class ConnectionStatusView
		{
			/// <summary>
			/// Traced example: this getter asks for "Configurator.ConnectionStatusView.Status"; a
			/// ConfigStorage property with the same final name would still resolve separately
			/// because the middle segment differs.
			/// </summary>
			public static string Status
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.Status"); }
			}

			public static string Extension
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.Extension"); }
			}

			public static string Ports
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.Ports"); }
			}

			/// <summary>
			/// Short generic names such as Connection or Ports are safe to reuse in other nested
			/// classes; the class name in the key keeps the lookups apart.
			/// </summary>
			public static string Connection
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.Connection"); }
			}

			public static string SendRequest
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.SendRequest"); }
			}

			public static string HelpOnline
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.HelpOnline"); }
			}

			/// <summary>
			/// Returns caption text only; this getter performs no resizing and holds no size value.
			/// </summary>
			public static string Resize
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ConnectionStatusView.Resize"); }
			}
		}

		/// <summary>
		/// Also non-partial, so all monitoring strings are declared here; each key starts with
		/// Configurator.Monitoring followed by the property name.
		/// </summary>
		public static class Monitoring
		{
			/// <summary>
			/// The key keeps the property's exact spelling, CheckUnckeckAll, so both must change
			/// together if either is edited.
			/// </summary>
			public static string CheckUnckeckAll
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.CheckUnckeckAll"); }
			}

			public static string Title
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Title"); }
			}

			/// <summary>
			/// PutAddress and PutAddressHelp are paired only by name; they are looked up
			/// independently and may be translated independently.
			/// </summary>
			public static string PutAddress
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PutAddress"); }
			}

			public static string PutAddressHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PutAddressHelp"); }
			}

			/// <summary>
			/// Returns label text for a field; no credential is read, stored or produced by this
			/// property.
			/// </summary>
			public static string PutPassword
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PutPassword"); }
			}

			public static string PutPasswordHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PutPasswordHelp"); }
			}

			public static string Interval
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Interval"); }
			}

			/// <summary>
			/// TwoSec, FiveSec, TenSec, Sec30 and Sec45 return labels only; the interval lengths
			/// themselves are not defined in these getters, so editing a translation changes
			/// nothing about timing.
			/// </summary>
			public static string TwoSec
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.TwoSec"); }
			}

			public static string FiveSec
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.FiveSec"); }
			}

			public static string TenSec
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.TenSec"); }
			}

			public static string ServersForMonitoring
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ServersForMonitoring"); }
			}

			public static string Apply
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Apply"); }
			}

			public static string Address
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Address"); }
			}

			public static string IntervalInfo
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.IntervalInfo"); }
			}

			public static string MonitoringOn
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.MonitoringOn"); }
			}

			public static string ServerForMonitoring
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ServerForMonitoring"); }
			}

			public static string ConfigureMonitoring
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ConfigureMonitoring"); }
			}

			/// <summary>
			/// Sec30 and Sec45 put the number after the word while the earlier entries spell it
			/// first; use each name as it stands, since the key copies it exactly.
			/// </summary>
			public static string Sec30
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Sec30"); }
			}

			public static string Sec45
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Sec45"); }
			}

			public static string NonMonitoringAddress
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.NonMonitoringAddress"); }
			}

			/// <summary>
			/// Configured and NotConfigured are two separate keys; picking between them based on
			/// any state is left to the caller.
			/// </summary>
			public static string Configured
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Configured"); }
			}

			public static string NotConfigured
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.NotConfigured"); }
			}

			public static string PushHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PushHelp"); }
			}

			/// <summary>
			/// MonDescription and Mon are independent lookups despite the shared prefix in their
			/// names.
			/// </summary>
			public static string MonDescription
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.MonDescription"); }
			}

			public static string Mon
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Mon"); }
			}

			public static string ApplyAndClose
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ApplyAndClose"); }
			}

			/// <summary>
			/// This Language key belongs to the Monitoring group; its full key is
			/// Configurator.Monitoring.Language, so it does not clash with a same-named entry
			/// elsewhere.
			/// </summary>
			public static string Language
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Language"); }
			}

			public static string OthersProblems
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.OthersProblems"); }
			}

			/// <summary>
			/// The key keeps the lowercase p in Camerasproblems, which differs from the casing of
			/// ServersProblems and OthersProblems; the literal must match the translation entry
			/// exactly as written.
			/// </summary>
			public static string Camerasproblems
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.Camerasproblems"); }
			}

			public static string ServersProblems
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ServersProblems"); }
			}

			public static string EmailSendingTypes
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailSendingTypes"); }
			}

			public static string AddressesToSend
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.AddressesToSend"); }
			}

			/// <summary>
			/// A label for an email password field; the getter returns only translated text and
			/// never touches the value the user enters.
			/// </summary>
			public static string PasswordToEmail
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.PasswordToEmail"); }
			}

			public static string EmailToSend
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailToSend"); }
			}

			/// <summary>
			/// SmtpServerPort and SmtpAddressServer label separate fields; neither getter validates
			/// or holds a port or address.
			/// </summary>
			public static string SmtpServerPort
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.SmtpServerPort"); }
			}

			public static string ChangeOauth
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ChangeOauth"); }
			}

			public static string SmtpAddressServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.SmtpAddressServer"); }
			}

			/// <summary>
			/// GoogleOauth and YandexOauth return option labels for those public services; no
			/// authentication is started by reading them.
			/// </summary>
			public static string GoogleOauth
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.GoogleOauth"); }
			}

			public static string YandexOauth
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.YandexOauth"); }
			}

			public static string UsersSmtp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.UsersSmtp"); }
			}

			public static string SmtpAuthType
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.SmtpAuthType"); }
			}

			/// <summary>
			/// Error texts such as ErrorSaveMonitoringEmail and ErrorGetEmailSettings are plain
			/// lookups; the getter does not inspect or include any error details.
			/// </summary>
			public static string ErrorSaveMonitoringEmail
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ErrorSaveMonitoringEmail"); }
			}

			public static string OpenEmailSettingsWindow
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.OpenEmailSettingsWindow"); }
			}

			public static string ErrorGetEmailSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ErrorGetEmailSettings"); }
			}

			public static string EmailSettingsWindowHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailSettingsWindowHeader"); }
			}

			public static string EmailSettingsMonitoringHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailSettingsMonitoringHeader"); }
			}

			/// <summary>
			/// The Help and HelpHeader pairs here, EmailSettingsMonitoringHeaderHelp and
			/// ManyAddressesHelp, each need two reads to show a header with its body.
			/// </summary>
			public static string EmailSettingsMonitoringHeaderHelpHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailSettingsMonitoringHeaderHelpHeader"); }
			}

			public static string EmailSettingsMonitoringHeaderHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.EmailSettingsMonitoringHeaderHelp"); }
			}

			public static string ManyAddressesHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ManyAddressesHelp"); }
			}

			public static string ManyAddressesHelpHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ManyAddressesHelpHeader"); }
			}

			public static string ErrorNullServerFrom
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.ErrorNullServerFrom"); }
			}

			/// <summary>
			/// CheckConnectionTitle, CheckConnectionSuccessMessage, CheckConnectionFailureMessage
			/// and CheckConnection are four separate keys; which one is shown after a check is
			/// decided by the caller, not here.
			/// </summary>
			public static string CheckConnectionTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.CheckConnectionTitle"); }
			}

			public static string CheckConnectionSuccessMessage
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.CheckConnectionSuccessMessage"); }
			}

			public static string CheckConnectionFailureMessage
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.CheckConnectionFailureMessage"); }
			}

			public static string CheckConnection
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.CheckConnection"); }
			}

			public static string MonitoringTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.MonitoringTitle"); }
			}

			public static string VerifyConnection
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.VerifyConnection"); }
			}

			/// <summary>
			/// Returns a caption only; the recommended value itself is not produced by this getter.
			/// </summary>
			public static string RecommendedValue
			{
				get { return LocalizationManager.Instance.Translate("Configurator.Monitoring.RecommendedValue"); }
			}
		}

		public static partial class ServerUpdate
		{
			/// <summary>
			/// Begins the ServerUpdate class, declared partial, whose keys use the prefix
			/// Configurator.ServerUpdate; traced example: this getter asks for
			/// "Configurator.ServerUpdate.RevertButton". Every member declared under this class
			/// must keep that same prefix in its key literal.
			/// </summary>
			public static string RevertButton
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.RevertButton"); }
			}

			/// <summary>
			/// The status strings StatusWaiting, StatusReadyToDownload, StatusReadyToInstall,
			/// StatusInstalling and StatusReverting return labels only; no update state is read or
			/// changed by these getters.
			/// </summary>
			public static string StatusWaiting
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusWaiting"); }
			}

			public static string StatusReadyToDownload
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusReadyToDownload"); }
			}

			/// <summary>
			/// This status label is named Downloading, without the Status prefix its neighbours
			/// share, and its key follows that name: Configurator.ServerUpdate.Downloading.
			/// </summary>
			public static string Downloading
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Downloading"); }
			}

			public static string StatusReadyToInstall
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusReadyToInstall"); }
			}

			public static string StatusInstalling
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusInstalling"); }
			}

			public static string StatusReverting
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusReverting"); }
			}

			public static string PacketVersion
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PacketVersion"); }
			}

			public static string LoadPacketHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPacketHelp"); }
			}

			public static string DontDownloadPacketToServersHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.DontDownloadPacketToServersHelp"); }
			}

			public static string WaitHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.WaitHelp"); }
			}

			public static string InstallHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.InstallHelp"); }
			}

			/// <summary>
			/// PacketEmpty, PressForLoad, PacketLoading, PressForBreak and PressForReplace are
			/// independent lookups; nothing here links them to one another or to packet state.
			/// </summary>
			public static string PacketEmpty
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PacketEmpty"); }
			}

			public static string PressForLoad
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PressForLoad"); }
			}

			public static string PacketLoading
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PacketLoading"); }
			}

			public static string PressForBreak
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PressForBreak"); }
			}

			public static string PressForReplace
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PressForReplace"); }
			}

			public static string UpdatePacket
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.UpdatePacket"); }
			}

			public static string Servers
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Servers"); }
			}

			public static string Server
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Server"); }
			}

			public static string ServerType
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerType"); }
			}

			public static string ServerVersion
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerVersion"); }
			}

			public static string ServerStatus
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerStatus"); }
			}

			public static string Actions
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Actions"); }
			}

			/// <summary>
			/// BreakButton, DownloadButton and InstallButton, along with RevertButton above, return
			/// button captions; reading them performs no action.
			/// </summary>
			public static string BreakButton
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.BreakButton"); }
			}

			public static string DownloadButton
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.DownloadButton"); }
			}

			public static string InstallButton
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.InstallButton"); }
			}

			/// <summary>
			/// RevertWarningText and RevertWarningTitle are fetched separately, so a dialog showing
			/// both makes two Translate calls.
			/// </summary>
			public static string RevertWarningText
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.RevertWarningText"); }
			}

			public static string RevertWarningTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.RevertWarningTitle"); }
			}

			/// <summary>
			/// IncorrectPacketError, IncompatibilityPacketError and NotCommonInstallerError are
			/// fixed texts; deciding which failure applies happens outside these getters.
			/// </summary>
			public static string IncorrectPacketError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.IncorrectPacketError"); }
			}

			public static string IncompatibilityPacketError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.IncompatibilityPacketError"); }
			}

			public static string NotCommonInstallerError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.NotCommonInstallerError"); }
			}

			public static string PacketErrorTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.PacketErrorTitle"); }
			}

			public static string ServerUpdateTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerUpdateTitle"); }
			}

			/// <summary>
			/// The key keeps the uppercase NVR exactly as in the property name.
			/// </summary>
			public static string NVRHelpText
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.NVRHelpText"); }
			}

			public static string CantUpdateHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.CantUpdateHelp"); }
			}

			public static string DowngradeInfoText
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.DowngradeInfoText"); }
			}

			/// <summary>
			/// Last ServerUpdate entry; like the rest, its key is the class prefix plus the
			/// property name, Configurator.ServerUpdate.LoadPacketIncorrectInstaller.
			/// </summary>
			public static string LoadPacketIncorrectInstaller
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPacketIncorrectInstaller"); }
			}
		}
	}
}
