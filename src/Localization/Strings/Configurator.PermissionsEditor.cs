/*
 * Exposes the permissions editor's display texts as static read-only properties, each of which
 * passes a fixed dotted key to LocalizationManager.Instance.Translate. Because every property is
 * expression-bodied, the lookup runs again on each read and nothing is cached here. The key
 * repeats the nesting of the enclosing classes followed by the property name, so Configurator,
 * PermissionsEditor and the nested ChangePassword and PtzPriority classes supply its prefix. The
 * only shared dependency is the singleton reached through LocalizationManager.Instance, so reads
 * can happen in any order.
 */
namespace Localization.Strings
{ public static partial class Configurator { public static partial class PermissionsEditor
{ public static string CanConfigureWorkplace => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanConfigureWorkplace");
/// <summary>
/// A caller that stores the returned string keeps whatever Translate gave at that moment, while a
/// caller that reads the property again gets a fresh lookup. For example, a binding to
/// IsSecMapsBindingGroupEnabled that re-reads it re-runs Translate with
/// "Configurator.PermissionsEditor.IsSecMapsBindingGroupEnabled".
/// </summary>
public static string IsSecMapsBindingGroupEnabled => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.IsSecMapsBindingGroupEnabled");
public static string GroupSecMapsAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupSecMapsAccess");
/// <summary>
/// The ToolTip entry is an independent key with its own literal. It is not built from
/// CanReceiveMobilePush at runtime, so a tooltip exists only where a matching property is declared.
/// </summary>
public static string CanReceiveMobilePushToolTip => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanReceiveMobilePushToolTip");
public static string DemoPermissionsRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.DemoPermissionsRights");
/// <summary>
/// Role and RoleToolTip are two separate lookups, and the caller chooses which one goes to the
/// label and which to the tooltip. Renaming either property leaves its key unchanged, because the
/// key is the string literal and not the member name.
/// </summary>
public static string Role => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Role");
public static string RoleToolTip => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RoleToolTip");
public static string Admin => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Admin");
/// <summary>
/// The literal repeats the property name character for character. Respelling only the property
/// keeps the old lookup, while respelling only the literal makes a different key, so both must
/// change together to stay in step.
/// </summary>
public static string JuniourAdmin => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.JuniourAdmin");
public static string Operator => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Operator");
public static string CanConfigureChannels => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanConfigureChannels");
/// <summary>
/// OnlyAdd, OnlyModify and FullAccess are unrelated properties as far as this class goes. Any
/// grouping of them into one choice, and their order, is decided by the code that reads them.
/// </summary>
public static string OnlyAdd => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OnlyAdd");
public static string OnlyModify => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OnlyModify");
public static string FullAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.FullAccess");
/// <summary>
/// Stages, "All" entries, rights names and Modify texts each come as a parallel trio for Analitics,
/// Plans and Servers. Nothing here ties the trios together, so a new area needs a new property
/// added to every family by hand.
/// </summary>
public static string AnaliticsStageName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AnaliticsStageName");
public static string PlansStageName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PlansStageName");
public static string ServersStageName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ServersStageName");
public static string ConfigureChannelPermission => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ConfigureChannelPermission");
public static string AllAnalitics => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllAnalitics");
public static string AllPlans => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllPlans");
public static string AllServers => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllServers");
public static string AnaliticsRightsName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AnaliticsRightsName");
public static string PlansRightsName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PlansRightsName");
public static string ServersRightsName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ServersRightsName");
public static string ModifyServersRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ModifyServersRights");
public static string ModifyPlansRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ModifyPlansRights");
public static string ModifyAnaliticsRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ModifyAnaliticsRights");
/// <summary>
/// The expand and collapse captions are two separate keys. Switching between them on state is left
/// to the caller, and this class keeps no flag of its own.
/// </summary>
public static string ExpandedButtonTextExpand => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ExpandedButtonTextExpand");
public static string ExpandedButtonTextCollaps => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ExpandedButtonTextCollaps");
public static string AddGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddGroup");
public static string AddUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddUser");
public static string RemoveUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RemoveUser");
public static string RemoveGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RemoveGroup");
/// <summary>
/// Each area in this block comes as a view/edit pair, such as SystemRigths with EditSystemRigths
/// and CamerasRigths with EditCamerasRigths. SystemRigths1 further down is a distinct property with
/// a distinct literal key, so it returns its own entry and not this one.
/// </summary>
public static string SystemRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SystemRigths");
public static string EditSystemRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditSystemRigths");
public static string CamerasRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CamerasRigths");
public static string EditCamerasRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditCamerasRigths");
public static string GridsRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GridsRigths");
public static string EditGridsRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditGridsRigths");
public static string SecMapsRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SecMapsRights");
public static string EditSecMapsRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditSecMapsRigths");
public static string TimeCreation => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.TimeCreation");
public static string AttachToGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AttachToGroup");
public static string Comment => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Comment");
public static string RealTime => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RealTime");
public static string Archive => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Archive");
public static string CancelEditing => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CancelEditing");
public static string SaveEditing => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SaveEditing");
public static string GroupName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupName");
public static string GroupComment => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupComment");
/// <summary>
/// The value is returned exactly as Translate yields it, without trimming, padding or concatenation
/// here. Any spacing the name refers to must therefore come from the translated text itself.
/// </summary>
public static string GroupWithSpace => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupWithSpace");
public static string BackButton => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.BackButton");
public static string NextButton => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NextButton");
public static string UserHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserHeader");
public static string UserGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserGroup");
public static string UserName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserName");
/// <summary>
/// Pass is a label text only. No password value passes through this class.
/// </summary>
public static string Pass => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Pass");
public static string ChangePasswordAction => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePasswordAction");
public static string AddPassword => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddPassword");
public static string ChangeToAd => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangeToAd");
public static string ChangeToMc => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangeToMc");
/// <summary>
/// OneRigthRealTimeAndArchive and RealTmeAndArchve are separate members with separate literals, so
/// each returns its own entry even though both relate to RealTime and Archive.
/// </summary>
public static string OneRigthRealTimeAndArchive => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OneRigthRealTimeAndArchive");
public static string RealTmeAndArchve => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RealTmeAndArchve");
public static string ShowGroups => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ShowGroups");
public static string EditGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditGroup");
public static string EditUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditUser");
public static string CloneGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CloneGroup");
public static string EditRightToCamera => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditRightToCamera");
public static string HEaderRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.HEaderRigths");
/// <summary>
/// Allgrids and AllGrids, the latter declared further down, differ only in letter case. C# treats
/// them as two members, and their literals are two distinct strings, so a caller must pick the
/// exact member it needs.
/// </summary>
public static string Allgrids => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Allgrids");
/// <summary>
/// These validation messages supply text only. The comparisons of passwords and names that decide
/// when to show them are made by the callers.
/// </summary>
public static string PasswordAreNotEquals => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PasswordAreNotEquals");
public static string GroupNameIsEmpty => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupNameIsEmpty");
public static string GroupNameIsAlreadyExist => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupNameIsAlreadyExist");
public static string GroupSettings => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupSettings");
public static string UserNameIsEmpty => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserNameIsEmpty");
public static string UserNameAlradyExist => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserNameAlradyExist");
public static string AllSecmaps => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllSecmaps");
/// <summary>
/// UnifiedLogAccessRight and UnifiedLogAccess are two different keys. OnlyWatch with
/// WatchAndConfigure, and AllUsersInUnifiedLog with OnlyCurrentUserInUnifiedLog, are likewise plain
/// pairs whose pairing exists only where they are used.
/// </summary>
public static string UnifiedLogAccessRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UnifiedLogAccessRight");
public static string OnlyWatch => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OnlyWatch");
public static string WatchAndConfigure => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.WatchAndConfigure");
public static string UnifiedLogAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UnifiedLogAccess");
public static string OnlyReadingMessages => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OnlyReadingMessages");
public static string ReadAndWriteAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ReadAndWriteAccess");
public static string ChatAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChatAccess");
public static string ReportAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ReportAccess");
public static string ArchMarksAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ArchMarksAccess");
public static string SearchAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SearchAccess");
public static string PlanAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PlanAccess");
public static string AllUsersInUnifiedLog => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllUsersInUnifiedLog");
public static string OnlyCurrentUserInUnifiedLog => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OnlyCurrentUserInUnifiedLog");
public static string ChangePassRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassRight");
public static string Profiles => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Profiles");
public static string SecMapsHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SecMapsHeader");
public static string AddingGroupHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddingGroupHeader");
public static string AddingUserHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddingUserHeader");
public static string GroupEditingHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupEditingHeader");
public static string EditingUserHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditingUserHeader");
/// <summary>
/// The confirmation text is returned without any formatting step. Any insertion of a user or group
/// name is therefore up to the caller.
/// </summary>
public static string SureRemoveUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SureRemoveUser");
public static string EditingSystemRigthsHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditingSystemRigthsHeader");
public static string EditingCameraRigthsHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditingCameraRigthsHeader");
public static string AllGroups => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllGroups");
public static string AllGrids => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllGrids");
public static string AllSecmapsHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllSecmapsHeader");
public static string ObjectsAndCamerasHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ObjectsAndCamerasHeader");
public static string AllObjectsAndCamerasHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllObjectsAndCamerasHeader");
public static string SystemRigths1 => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SystemRigths1");
public static string AllSystemRigths => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllSystemRigths");
public static string ConfigureHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ConfigureHeader");
public static string CameraAccessHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CameraAccessHeader");
public static string ClientAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ClientAccess");
public static string ExternalAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ExternalAccess");
public static string RigthOnSystemRigth => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.RigthOnSystemRigth");
public static string AddAndModify => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddAndModify");
public static string NameAndRole => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NameAndRole");
public static string NoAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NoAccess");
public static string ChooseAccessType => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChooseAccessType");
public static string ChooseChannelsForConfigure => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChooseChannelsForConfigure");
public static string ChooseServersForConfigure => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChooseServersForConfigure");
/// <summary>
/// This name is a translated display value fetched on each read. Comparing stored group names
/// against it would make the result depend on what Translate returns at the time.
/// </summary>
public static string AdminsGroupName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AdminsGroupName");
public static string AdminGroupComment => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AdminGroupComment");
public static string AdminUnchangablePermission => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AdminUnchangablePermission");
public static string OperatorUnchangablePermission => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.OperatorUnchangablePermission");
public static string UnableRemoveUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UnableRemoveUser");
public static string UnableRemoveGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UnableRemoveGroup");
public static string PasswordEmptyError => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PasswordEmptyError");
public static string SearchUsersAndGroups => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SearchUsersAndGroups");
public static string NameContainsInvalidCharacters => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NameContainsInvalidCharacters");
public static string Name => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Name");
public static string AvailableCameras => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AvailableCameras");
public static string Edit => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Edit");
public static string GroupMainPermissions => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupMainPermissions");
public static string EditButtonText => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.EditButtonText");
public static string Delete => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Delete");
public static string Brirarel => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Brirarel");
public static string Ad => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Ad");
public static string UserType => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserType");
/// <summary>
/// Each CanX text is a separate property. The Hint variants, such as
/// CanAcceptAlarmWithoutConfirmationHint and CanUseDatabaseHint, each have their own literal key
/// and are not derived from the base text.
/// </summary>
public static string CanUseDeferredReload => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanUseDeferredReload");
public static string CanRunUserScenarios => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanRunUserScenarios");
public static string CanChangeViews => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanChangeViews");
public static string CanWorkWithCell => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanWorkWithCell");
public static string CanUseDatabase => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanUseDatabase");
public static string CanRemoveBlurring => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanRemoveBlurring");
public static string CanAcceptAlarmWithoutConfirmation => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAcceptAlarmWithoutConfirmation");
public static string CanAcceptAlarmWithoutConfirmationHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAcceptAlarmWithoutConfirmationHint");
public static string CanAccessGis => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAccessGis");
public static string CanUseDatabaseHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanUseDatabaseHint");
public static string CanChangeDataFromIntellectualPluginsHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanChangeDataFromIntellectualPluginsHint");
/// <summary>
/// The limit right and its hint are two lookups. Any number the user enters for the limit is
/// handled elsewhere, because only the caption and the hint text come from here.
/// </summary>
public static string LimitOfClientConnectionsPerUserRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.LimitOfClientConnectionsPerUserRight");
public static string LimitOfClientConnectionsPerUserRightHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.LimitOfClientConnectionsPerUserRightHint");
public static string Union => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Union");
/// <summary>
/// These removal notices are separate entries. The caller decides which of them to show, and
/// whether to show them, before or together with SureRemoveGroup.
/// </summary>
public static string AllUserWillBeRemovedWithGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AllUserWillBeRemovedWithGroup");
public static string BotUserWillBeRemoved => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.BotUserWillBeRemoved");
public static string UnionUserWillBeRemoved => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UnionUserWillBeRemoved");
public static string SureRemoveGroup => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.SureRemoveGroup");

/// <summary>
/// The nested class adds ".ChangePassword" to the key prefix. For example, NewPass resolves as
/// Configurator, then PermissionsEditor, then ChangePassword, then NewPass, giving
/// "Configurator.PermissionsEditor.ChangePassword.NewPass". The class is not partial, so all of its
/// members are in this declaration.
/// </summary>
public static class ChangePassword
{
public static string NewPass => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.NewPass");
/// <summary>
/// The literal keeps the same letters as the property name, so the lookup depends on exactly this
/// spelling.
/// </summary>
public static string ConfigrmNewPass => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.ConfigrmNewPass");
public static string Cancel => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.Cancel");
public static string Ok => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.Ok");
public static string OldPassword => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.OldPassword");
public static string ChangePassHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.ChangePassHeader");
/// <summary>
/// ErrorChangePass and PassSuccessChanged are only result messages. The outcome of the password
/// change that selects between them is decided by the caller.
/// </summary>
public static string ErrorChangePass => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.ErrorChangePass");
public static string PassSuccessChanged => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.PassSuccessChanged");
public static string ClientChangePassHeader => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ChangePassword.ClientChangePassHeader");
}
/// <summary>
/// The six priority captions, from Technical through Maximal, are plain strings under the
/// ".PtzPriority" prefix. Their order in the source carries no value at runtime, so any ranking or
/// mapping to priority levels lives in the code that uses them.
/// </summary>
public static class PtzPriority
{
public static string Technical => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.Technical");
public static string Minimal => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.Minimal");
public static string Low => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.Low");
public static string Medium => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.Medium");
public static string High => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.High");
public static string Maximal => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PtzPriority.Maximal");
}
}}
}
