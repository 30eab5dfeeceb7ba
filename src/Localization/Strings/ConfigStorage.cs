/*
 * Exposes read-only string properties whose getters each pass a fixed dotted key to
 * LocalizationManager.Instance.Translate, so callers write ConfigStorage.Errors.SaveConfig instead
 * of a raw key string. The three nested classes only group keys by prefix: each key is the outer
 * class name, the nested class name and the property name joined by dots. No field, cache or other
 * static state is kept, and every read makes a new Translate call, so a value depends on what that
 * singleton returns at the moment of reading. No member has to be called before another.
 */
namespace Localization.Strings
{
    /// <summary>
    /// Has no members of its own besides the nested Errors, ConfigApi and States classes, whose
    /// keys all begin with ConfigStorage.
    /// </summary>
    public static class ConfigStorage
    {
        /// <summary>
        /// Every key in this group is ConfigStorage.Errors. followed by the property name
        /// unchanged; for example, LocalIpSetStorage reads the key
        /// ConfigStorage.Errors.LocalIpSetStorage.
        /// </summary>
        public static class Errors
        {
            // ReSharper disable InconsistentNaming

            public static string LocalIpSetStorage
            {
                // The key is a string literal and is not derived from the property name, so
                // renaming the property leaves the looked-up key as it is; both have to be edited
                // together to keep the name and the key in step.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.LocalIpSetStorage"); }
            }

            public static string ErrorGetStorageUrl
            {
                // Returns whatever Translate returns for the key, with no fallback text, trimming
                // or formatting added here; ErrorGetStorageUrl and StorageUrlIsNull further down
                // are two separate keys.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetStorageUrl"); }
            }

            public static string ErrorSetStorage
            {
                // If LocalizationManager.Instance is null when this is read, the getter throws
                // NullReferenceException; every getter in this file dereferences Instance the same
                // way.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorSetStorage"); }
            }

            public static string GetConfigIsNull
            {
                // GetConfigIsNull and ErrorGetConfig below are distinct keys, so changing the
                // translated text of one leaves the other as it was.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.GetConfigIsNull"); }
            }

            public static string ErrorGetConfig
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetConfig"); }
            }

            public static string CommonConfigException
            {
                // Despite its name this is only a string; nothing in this getter creates or throws
                // an exception.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.CommonConfigException"); }
            }

            public static string ServerSessionLimitExcessException
            {
                // Like CommonConfigException, this is plain text returned from Translate, and the
                // Exception suffix is simply part of the key
                // ConfigStorage.Errors.ServerSessionLimitExcessException.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ServerSessionLimitExcessException"); }
            }

            public static string ErrorRemoveServer
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorRemoveServer"); }
            }

            public static string ServerRequestErrorException
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ServerRequestErrorException"); }
            }

            public static string StorageUrlIsNull
            {
                // Pairs by name with ErrorGetStorageUrl above, but the two are looked up under
                // different keys and can hold different texts.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.StorageUrlIsNull"); }
            }

            public static string ErrorForceCreateStorage
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorForceCreateStorage"); }
            }

            public static string ErrorMergeSystems
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorMergeSystems"); }
            }

            public static string ErrorChangePort
            {
                // ErrorChangePort here and ConfigApi.ErrorChangeStoragePort are different keys in
                // different groups, ConfigStorage.Errors.ErrorChangePort and
                // ConfigStorage.ConfigApi.ErrorChangeStoragePort.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorChangePort"); }
            }

            public static string SaveConfig
            {
                // Unlike ErrorSavePlan and ErrorSaveVideowallConfig next to it, this key has no
                // Error prefix; it is exactly ConfigStorage.Errors.SaveConfig.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.SaveConfig"); }
            }

            public static string ErrorSavePlan
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorSavePlan"); }
            }

            public static string ErrorSaveVideowallConfig
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorSaveVideowallConfig"); }
            }

            public static string ErrorChangeIpLocal
            {
                // ErrorChangeIpLocal and ErrorChangeIp are two keys that differ only by the Local
                // suffix, and neither shares an entry with ConfigApi.ErrorLocalIp.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorChangeIpLocal"); }
            }

            public static string ErrorChangeIp
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorChangeIp"); }
            }

            public static string ErrorGetStorageStatus
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetStorageStatus"); }
            }

            public static string StorageStatusIsNull
            {
                // Each IsNull key is separate from its ErrorGet counterpart, here
                // ErrorGetStorageStatus just above.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.StorageStatusIsNull"); }
            }

            public static string ErrorGetPlan
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetPlan"); }
            }

            public static string ErrorPlanIsNull
            {
                // Unlike GetConfigIsNull, this key begins with Error; the literal text is the key,
                // so that prefix is part of what is looked up.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorPlanIsNull"); }
            }

            public static string ErrorStorageIdIsnull
            {
                // The key ends in Isnull with a lower-case n, copying the property name; as a
                // string it differs from a key ending in IsNull.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorStorageIdIsnull"); }
            }

            public static string ErrorGetStorageId
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetStorageId"); }
            }

            public static string ErrorGetVideowallConfig
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetVideowallConfig"); }
            }

            public static string ErrorVideowallConfigIsNull
            {
                // Counterpart of ErrorGetVideowallConfig above, under its own key
                // ConfigStorage.Errors.ErrorVideowallConfigIsNull.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorVideowallConfigIsNull"); }
            }

            public static string ErrorGetCommonConfigInfo
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetCommonConfigInfo"); }
            }

            public static string ErrorCommonConfigInfoIsNull
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorCommonConfigInfoIsNull"); }
            }

            public static string ErrorGetNonExistedPlans
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetNonExistedPlans"); }
            }

            public static string GetNonExistedPlansIsNull
            {
                // This IsNull key has no Error prefix, while ErrorGetNonExistedPlans above has
                // one; each is used as written.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.GetNonExistedPlansIsNull"); }
            }

            public static string ErrorGetConnectionsInfo
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetConnectionsInfo"); }
            }

            public static string GetConnectionsInfoIsNull
            {
                // Same naming shape as GetNonExistedPlansIsNull: the key is
                // ConfigStorage.Errors.GetConnectionsInfoIsNull, separate from
                // ErrorGetConnectionsInfo.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.GetConnectionsInfoIsNull"); }
            }

            public static string ErrorGetServerInfo
            {
                // Has no IsNull counterpart in this group, unlike most other ErrorGet keys.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorGetServerInfo"); }
            }

            public static string ConfigurationSyncronizationError
            {
                // The key copies the property's spelling letter for letter,
                // ConfigStorage.Errors.ConfigurationSyncronizationError.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ConfigurationSyncronizationError"); }
            }

            public static string ServerMissingInConfigurationError
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ServerMissingInConfigurationError"); }
            }

            public static string ErrorDemoChangedUsers
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorDemoChangedUsers"); }
            }

            public static string UserBlocked
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.UserBlocked"); }
            }

            public static string UserLimitExceeded
            {
                // UserBlocked and UserLimitExceeded carry no Error prefix; their keys are
                // ConfigStorage.Errors.UserBlocked and ConfigStorage.Errors.UserLimitExceeded.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.UserLimitExceeded"); }
            }

            public static string InsufficientRightsForAddingServer
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.InsufficientRightsForAddingServer"); }
            }

            public static string ErrorWhileReceivingNetoworkAdapters
            {
                // The key repeats the property name exactly, so editing the spelling in only one
                // of the two makes them differ.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.Errors.ErrorWhileReceivingNetoworkAdapters"); }
            }

            // ReSharper restore InconsistentNaming
        }


        /// <summary>
        /// Keys here start with ConfigStorage.ConfigApi., a prefix apart from Errors, so a property
        /// name that appears in both groups would still map to two different keys.
        /// </summary>
        public static class ConfigApi
        {
            public static string ErrorLocalIp
            {
                // ErrorLocalIp here is separate from Errors.ErrorChangeIpLocal and
                // Errors.LocalIpSetStorage, despite their similar names.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorLocalIp"); }
            }

            public static string ErrorLocalIP2
            {
                // Casing is part of the key: this one reads ConfigStorage.ConfigApi.ErrorLocalIP2
                // with IP in capitals, while the property above uses Ip.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorLocalIP2"); }
            }

            public static string ErrorSameStorage
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorSameStorage"); }
            }

            public static string ErrorPrtNegative
            {
                // The text is looked up as it stands under
                // ConfigStorage.ConfigApi.ErrorPrtNegative; this getter checks no port value and
                // takes no argument.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorPrtNegative"); }
            }

            public static string ErrorChangeStoragePort
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorChangeStoragePort"); }
            }

            public static string ErrorRemoveMain
            {
                // The last ConfigApi entry; keys in this group are six in all, each following the
                // same prefix rule.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.ConfigApi.ErrorRemoveMain"); }
            }

        }

        /// <summary>
        /// Keys here start with ConfigStorage.States.; each getter returns text only and holds no
        /// state value or enum.
        /// </summary>
        public static class States
        {
            public static string Connect
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.Connect"); }
            }

            public static string Disconnect
            {
                // Disconnect and Disconnect2 below are two separate keys, as the digit is part of
                // the key text.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.Disconnect"); }
            }

            public static string Main
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.Main"); }
            }

            public static string NeedUpdate
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.NeedUpdate"); }
            }

            public static string Disconnect2
            {
                // Looked up as ConfigStorage.States.Disconnect2, independent of the Disconnect
                // entry.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.Disconnect2"); }
            }

            public static string StorageWorking
            {
                // StorageWorking and StorageBroken are a pair of separate keys under the States
                // prefix.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.StorageWorking"); }
            }

            public static string StorageBroken
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.StorageBroken"); }
            }

            public static string NoAccess
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.NoAccess"); }
            }

            public static string IncorrectConfig
            {
                // IncorrectConfig, LicenceError and ArchiveFilesCorrupted follow the same rule,
                // ConfigStorage.States. plus the property name.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.IncorrectConfig"); }
            }
            public static string LicenceError
            {
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.LicenceError"); }
            }

            public static string ArchiveFilesCorrupted
            {
                // The last key in this file, ConfigStorage.States.ArchiveFilesCorrupted.
                get { return LocalizationManager.Instance.Translate("ConfigStorage.States.ArchiveFilesCorrupted"); }
            }
            
        }
    }
}
