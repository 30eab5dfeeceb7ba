/*
 * Supplies every text of the permissions editor as static read-only properties, with each getter
 * passing a literal key built from "Configurator.PermissionsEditor." and the property name to
 * LocalizationManager.Instance.Translate. The lookup runs again on each read, so no text is kept
 * here, and the key literal, not the identifier, decides which entry is fetched. The members fall
 * into hints for list actions, password texts, group and user texts, and a long run of
 * Can-prefixed right labels.
 */
using System.Resources;

namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static partial class PermissionsEditor
    {
      /// <summary>
      /// The add and delete hints for groups and users are four separate keys, with the Active
      /// Directory and move hints declared further down.
      /// </summary>
      public static string AddGroupHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddGroupHint");
      public static string AddUserHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddUserHint");
      /// <summary>
      /// The password texts are spread out: ApplyPassword here, PasswordApplied and
      /// PasswordsMismatch in the middle, and Userpassword with UserpasswordRepeat after them; each
      /// is a separate lookup.
      /// </summary>
      public static string ApplyPassword => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.ApplyPassword");
      public static string AvailableRights => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AvailableRights");
      /// <summary>
      /// Right labels from here to CanPTZRight use one key per right, so adding a right means
      /// adding both a property and an entry under the matching dotted key.
      /// </summary>
      public static string CanAccessExpertMode => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAccessExpertMode");
      public static string CanChangeChannelsModeRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanChangeChannelsModeRight");
      public static string CanCloseRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanCloseRight");
      public static string CanConfigRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanConfigRight");
      public static string CanManageRec => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanManageRec");
      public static string CanPTZRight => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanPTZRight");
      /// <summary>
      /// DeleteGroupConfirm is the only confirmation text in this class; its key sits beside the
      /// DeleteGroupHint tooltip text but stays independent of it.
      /// </summary>
      public static string DeleteGroupConfirm => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.DeleteGroupConfirm");
      public static string DeleteGroupHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.DeleteGroupHint");
      public static string DeleteUserHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.DeleteUserHint");
      /// <summary>
      /// The group access labels for archive and realtime video, and GroupMembership, are looked up
      /// under their own keys, with the Groups and Users headings separate from them.
      /// </summary>
      public static string GroupArchiveAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupArchiveAccess");
      public static string GroupCreatingError => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupCreatingError");
      public static string GroupMembership => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupMembership");
      public static string GroupRealtimeVideoAccess => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.GroupRealtimeVideoAccess");
      public static string Groups => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Groups");
      /// <summary>
      /// Default names for new groups and users are translated on each read, so a name produced
      /// earlier keeps the language in effect when it was read.
      /// </summary>
      public static string NewGroupDefaultName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NewGroupDefaultName");
      public static string NewUserDefaultName => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NewUserDefaultName");
      /// <summary>
      /// Error and status texts such as NoUsersSelected, GroupCreatingError and UserCreatingError
      /// are plain strings with no formatting done here.
      /// </summary>
      public static string NoUsersSelected => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.NoUsersSelected");
      public static string PasswordApplied => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PasswordApplied");
      public static string PasswordsMismatch => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.PasswordsMismatch");
      public static string UserCreatingError => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserCreatingError");
      /// <summary>
      /// The lowercase p in Userpassword is part of the key, since the literal copies the
      /// identifier exactly.
      /// </summary>
      public static string Userpassword => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Userpassword");
      public static string UserpasswordRepeat => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.UserpasswordRepeat");
      public static string Users => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.Users");
      /// <summary>
      /// Sound rights come as a receive and a transmit pair, each with its own key.
      /// </summary>
      public static string CanReceiveSound => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanReceiveSound");
      public static string CanTransmitSound => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanTransmitSound");
      public static string CanAccessNewCamera => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAccessNewCamera");
      public static string CanConnectToMobileServer => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanConnectToMobileServer");
      /// <summary>
      /// The spelling of this name is copied into the key, so the identifier and the literal must
      /// change together or the lookup fetches a different entry.
      /// </summary>
      public static string CanChangDataFromIntellectualPlugins => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanChangDataFromIntellectualPlugins");
      /// <summary>
      /// The unified-log rights are two keys: one for access itself and one for access to all
      /// users' entries.
      /// </summary>
      public static string CanAccessUnifiedLog => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAccessUnifiedLog");
      public static string CanAccessToAllUsersInUnifiedLog => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanAccessToAllUsersInUnifiedLog");
      /// <summary>
      /// The Active Directory add hint belongs with the add hints at the top of the class but is
      /// declared here; order does not affect lookups.
      /// </summary>
      public static string AddActiveDirectoryUserHint => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.AddActiveDirectoryUserHint");
      public static string CanReceiveMobilePush => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanReceiveMobilePush");
      /// <summary>
      /// MoveUpUser and MoveDownUser are separate keys from the MoveUp and MoveDown texts of the
      /// maps editor, because their class segment differs.
      /// </summary>
      public static string MoveUpUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.MoveUpUser");
      public static string MoveDownUser => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.MoveDownUser");
      public static string CanUseArchiveExport => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanUseArchiveExport");
      /// <summary>
      /// The messenger send and receive rights are independent entries, like the sound pair above.
      /// </summary>
      public static string MessengerCanSendMessages => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.MessengerCanSendMessages");
      public static string MessengerCanReceiveMessages => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.MessengerCanReceiveMessages");
      /// <summary>
      /// The two videowall rights, browsing and configuring, close the class and follow the same
      /// one-key-per-right pattern.
      /// </summary>
      public static string CanBrowsingVideowall => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanBrowsingVideowall");
      public static string CanConfigureVideowall => LocalizationManager.Instance.Translate("Configurator.PermissionsEditor.CanConfigureVideowall");
    }
  }
}
