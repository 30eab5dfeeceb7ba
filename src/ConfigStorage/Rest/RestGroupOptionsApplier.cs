    /*
     * Static helpers that copy a REST group's partial settings onto a stored user group and its
     * per-channel permissions in the config, plus the mapping from the group's two configure flags
     * back to a role. Each Modify method returns early when its block is null, and it writes only
     * the values that are given: nullable values with HasValue, or lists that are not null.
     * Channel id lists replace the current permissions: every channel in SecChannels is forbidden,
     * then only the listed ids are allowed. Most blocks are ignored for admin groups, and the
     * junior admin block applies only to junior admins. Validation throws RestParsingException,
     * and values already written in the same call remain.
     */
    using System;
    using System.Linq;
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Rest.Exceptions;
    using ConfigStorage.Rest.Configure.Objects.System;
    namespace ConfigStorage.Rest
    {
        internal class RestGroupOptionsApplier
        {
            /// <summary>
            /// A null role leaves the group untouched. Otherwise Operator sets CanConfigure false
            /// and FullConfigAccess false, JuniorAdmin sets them true and false, and SeniorAdmin
            /// sets both true. This is the exact inverse of GetConfiguringType. Moving to Operator
            /// or JuniorAdmin changes only these two flags; channel permissions are left to the
            /// appliers that run after this one.
            /// </summary>
            public static void ModifyConfiguringType(CommonConfig config, UserGroup userGroup, RestGroup restGroup)
            {
                if (!restGroup.ConfiguringType.HasValue)
                {
                    return;
                }
                userGroup.CanConfigure = restGroup.ConfiguringType.Value != ConfiguringType.Operator;
                userGroup.FullConfigAccess = restGroup.ConfiguringType.Value == ConfiguringType.SeniorAdmin;
                // Promotion to SeniorAdmin resets the group to default permissions and then allows
                // realtime, archive and configure access on every channel in SecChannels. Senior
                // admins receive no channel lists from the REST side, so this loop is what gives
                // them full channel access.
                if (restGroup.ConfiguringType == ConfiguringType.SeniorAdmin)
                {
                    userGroup.GrantDefaultPermissions();
                    foreach (var camera in config.ChannelsConfig.SecChannels)
                    {
                        var cameraId = camera.Id;
                        config.AllowRTchannel(cameraId, userGroup);
                        config.AllowArchiveChannel(cameraId, userGroup);
                        config.AllowChannelToConfigure(cameraId, userGroup);
                    }
                }
            }
            /// <summary>
            /// Ignored entirely for groups whose IsAdmin is true. Each of the three flags is copied
            /// only when the request gives a value, so an omitted flag keeps its stored setting.
            /// </summary>
            public static void ModifyWebAndMobileOptions(RestGroup restGroup, UserGroup userGroup)
            {
                var webAndMobileOptions = restGroup.WebAndMobileOptions;
                if (webAndMobileOptions == null || userGroup.IsAdmin)
                {
                    return;
                }
                if (webAndMobileOptions.TranscodedVideoFromMobileServerEnabled.HasValue)
                {
                    userGroup.CanGetTranscodedVideoFromMobileServer = webAndMobileOptions.TranscodedVideoFromMobileServerEnabled.Value;
                }
                if (webAndMobileOptions.VideoViaWebEnabled.HasValue)
                {
                    userGroup.CanAccessVideoViaWeb = webAndMobileOptions.VideoViaWebEnabled.Value;
                }
                if (webAndMobileOptions.MobilePushReceivingEnabled.HasValue)
                {
                    userGroup.CanReceiveMobilePush = webAndMobileOptions.MobilePushReceivingEnabled.Value;
                }
            }
            /// <summary>
            /// Ignored for IsAdmin groups. The realtime and archive lists are handled
            /// independently: a null list leaves that permission alone, and an empty list forbids
            /// every channel. For example, with channels A, B and C and a realtime list of [B], A
            /// and C become forbidden and only B is allowed, while archive access stays as it was
            /// if its list is null.
            /// </summary>
            public static void ModifyChnannelAccessOptions(CommonConfig config, RestGroup restGroup, UserGroup userGroup)
            {
                var channelsAccessOptions = restGroup.ChannelsAccessOptions;
                if (channelsAccessOptions == null || userGroup.IsAdmin)
                {
                    return;
                }
                // The one-permission flag is written before the lists and on its own, so giving
                // only this flag changes no channel permissions.
                if (channelsAccessOptions.AllowedOnePermissionForRealtimeAndArchiveEnabled.HasValue)
                {
                    userGroup.IsOnePermission = channelsAccessOptions.AllowedOnePermissionForRealtimeAndArchiveEnabled.Value;
                }
                if (channelsAccessOptions.ChannelsRealtimeAllowed != null)
                {
                    // Clear default settings
                    foreach (var camera in config.ChannelsConfig.SecChannels)
                    {
                        // Forbidding every channel first makes the request list authoritative;
                        // otherwise a channel allowed earlier would stay allowed after being left
                        // out of the list.
                        config.ForbidRTchannel(camera.Id, userGroup);
                    }
                    // Enable cameras allowed in restGroup
                    foreach (var cameraId in channelsAccessOptions.ChannelsRealtimeAllowed)
                    {
                        config.AllowRTchannel(cameraId, userGroup);
                    }
                }
                if (channelsAccessOptions.ChannelsArchiveAllowed != null)
                {
                    // Clear default settings
                    foreach (var camera in config.ChannelsConfig.SecChannels)
                    {
                        // The same forbid-then-allow reset as realtime, applied to archive access
                        // only.
                        config.ForbidArchiveChannel(camera.Id, userGroup);
                    }
                    // Enable cameras allowed in restGroup
                    foreach (var cameraId in channelsAccessOptions.ChannelsArchiveAllowed)
                    {
                        config.AllowArchiveChannel(cameraId, userGroup);
                    }
                }
                // This checks the request's role, not the group's. A request that names
                // JuniorAdmin never changes CanAccessNewCamera, while a request with no role set
                // still applies it.
                if (restGroup.ConfiguringType == ConfiguringType.JuniorAdmin)
                {
                    return;
                }
                if (channelsAccessOptions.AccessToNewCameraEnabled.HasValue)
                {
                    userGroup.CanAccessNewCamera = channelsAccessOptions.AccessToNewCameraEnabled.Value;
                }
            }
            /// <summary>
            /// Runs only when the group's IsJuniorAdmin is true, and it is called after
            /// ModifyConfiguringType. The configure-channel list uses the same
            /// forbid-all-then-allow reset as the access lists, and each capability flag is copied
            /// only when the request gives a value.
            /// </summary>
            public static void ModifyConfiguringJuniorAdminOptions(CommonConfig config, RestGroup restGroup, UserGroup userGroup)
            {
                var configuringJuniorAdminOptions = restGroup.ConfiguringJuniorAdminOptions;
                if (configuringJuniorAdminOptions == null || !userGroup.IsJuniorAdmin)
                {
                    return;
                }
                if (configuringJuniorAdminOptions.ConfigureChannelsAllowed != null)
                {
                    // Clear default settings
                    foreach (var camera in config.ChannelsConfig.SecChannels)
                    {
                        // Clears configure rights on every channel so that only the ids in the
                        // request end up configurable.
                        config.ForbidChannelToConfigure(camera.Id, userGroup);
                    }
                    // Enable cameras allowed in restGroup
                    foreach (var cameraId in configuringJuniorAdminOptions.ConfigureChannelsAllowed)
                    {
                        config.AllowChannelToConfigure(cameraId, userGroup);
                    }
                }
                if (configuringJuniorAdminOptions.ConfigureVideowallEnabled.HasValue)
                {
                    userGroup.CanConfigureVideowall = configuringJuniorAdminOptions.ConfigureVideowallEnabled.Value;
                }
                if (configuringJuniorAdminOptions.ConfigureChannelsEnabled.HasValue)
                {
                    userGroup.CanConfigureChannels = configuringJuniorAdminOptions.ConfigureChannelsEnabled.Value;
                }
                if (configuringJuniorAdminOptions.ConfigureAddChannelsEnabled.HasValue)
                {
                    userGroup.CanAddCameras = configuringJuniorAdminOptions.ConfigureAddChannelsEnabled.Value;
                }
                if (configuringJuniorAdminOptions.ConfigureModifyChannelsEnabled.HasValue)
                {
                    userGroup.CanModifyCameras = configuringJuniorAdminOptions.ConfigureModifyChannelsEnabled.Value;
                }
                if (configuringJuniorAdminOptions.ConfigureServersEnabled.HasValue)
                {
                    userGroup.CanConfigureServers = configuringJuniorAdminOptions.ConfigureServersEnabled.Value;
                }
                if (configuringJuniorAdminOptions.ConfigureRemoveChannelsEnabled.HasValue)
                {
                    userGroup.CanRemoveChannels = configuringJuniorAdminOptions.ConfigureRemoveChannelsEnabled.Value;
                }
            }
            /// <summary>
            /// Ignored for IsAdmin groups. Every flag is copied only when the request gives a
            /// value. The checks at the end (PTZ range, duplicate lists) run after the flags, so a
            /// request that fails them has already updated all earlier flags in this call.
            /// </summary>
            public static void ModifyWorkplaceOptions(UserGroup userGroup, RestGroup restGroup)
            {
                var workplaceOptions = restGroup.WorkplaceOptions;
                if (workplaceOptions == null || userGroup.IsAdmin)
                {
                    return;
                }
                if (workplaceOptions.ShutdownEnabled.HasValue)
                {
                    userGroup.CanShutdown = workplaceOptions.ShutdownEnabled.Value;
                }
                if (workplaceOptions.ChangeChannelModeEnabledEnabled.HasValue)
                {
                    userGroup.CanChangeChannelMode = workplaceOptions.ChangeChannelModeEnabledEnabled.Value;
                }
                if (workplaceOptions.ManageRecEnabled.HasValue)
                {
                    userGroup.CanManageRec = workplaceOptions.ManageRecEnabled.Value;
                }
                if (workplaceOptions.AccessExpertModeEnabled.HasValue)
                {
                    userGroup.CanAccessExpertMode = workplaceOptions.AccessExpertModeEnabled.Value;
                }
                if (workplaceOptions.PtzEnabled.HasValue)
                {
                    userGroup.CanPTZ = workplaceOptions.PtzEnabled.Value;
                }
                if (workplaceOptions.ReceiveSoundEnabled.HasValue)
                {
                    userGroup.CanReceiveSound = workplaceOptions.ReceiveSoundEnabled.Value;
                }
                if (workplaceOptions.TransmitSoundEnabled.HasValue)
                {
                    userGroup.CanTransmitSound = workplaceOptions.TransmitSoundEnabled.Value;
                }
                if (workplaceOptions.ReportsEnabled.HasValue)
                {
                    userGroup.CanAccessReports = workplaceOptions.ReportsEnabled.Value;
                }
                if (workplaceOptions.AnalystPluginsEditingEnabled.HasValue)
                {
                    userGroup.CanAccessEditingAnalystPluginsInClient = workplaceOptions.AnalystPluginsEditingEnabled.Value;
                }
                if (workplaceOptions.ConfigurationEnabled.HasValue)
                {
                    userGroup.CanConfigureWorkplace = workplaceOptions.ConfigurationEnabled.Value;
                }
                if (workplaceOptions.ExportVideoToAviEnabled.HasValue)
                {
                    userGroup.CanExportVideoToAvi = workplaceOptions.ExportVideoToAviEnabled.Value;
                }
                if (workplaceOptions.ExportVideoEnabled.HasValue)
                {
                    userGroup.CanUseArchiveExport = workplaceOptions.ExportVideoEnabled.Value;
                }
                if (workplaceOptions.CreateViewsEnabled.HasValue)
                {
                    userGroup.CanCreateViews = workplaceOptions.CreateViewsEnabled.Value;
                }
                if (workplaceOptions.ReceiveMainStreamEnabled.HasValue)
                {
                    userGroup.CanReceiveMainStream = workplaceOptions.ReceiveMainStreamEnabled.Value;
                }
                if (workplaceOptions.UnifiedLogEnabled.HasValue)
                {
                    userGroup.CanAccessUnifiedLog = workplaceOptions.UnifiedLogEnabled.Value;
                }
                if (workplaceOptions.ArchiveMarksEnabled.HasValue)
                {
                    userGroup.CanAccessArchiveMarks = workplaceOptions.ArchiveMarksEnabled.Value;
                }
                if (workplaceOptions.InteractiveSearchEnabled.HasValue)
                {
                    userGroup.CanAccessSearch = workplaceOptions.InteractiveSearchEnabled.Value;
                }
                if (workplaceOptions.UnifiedLogAccessToAllUsersEnabled.HasValue)
                {
                    userGroup.CanAccessToAllUsersInUnifiedLog = workplaceOptions.UnifiedLogAccessToAllUsersEnabled.Value;
                }
                if (workplaceOptions.PlansEnabled.HasValue)
                {
                    userGroup.CanAccessPlans = workplaceOptions.PlansEnabled.Value;
                }
                // UnifiedLogForbiddenEventTypes is a nullable value, so it is tested with HasValue
                // rather than a null check like the list fields below.
                if (workplaceOptions.UnifiedLogForbiddenEventTypes.HasValue)
                {
                    userGroup.ForbiddenEventTypesInUnifiedLog = workplaceOptions.UnifiedLogForbiddenEventTypes.Value;
                }
                if (workplaceOptions.ChangePasswordEnabled.HasValue)
                {
                    userGroup.CanChangePassword = workplaceOptions.ChangePasswordEnabled.Value;
                }
                if (workplaceOptions.DelayedClientReloadEnabled.HasValue)
                {
                    userGroup.CanDelayedClientReload = workplaceOptions.DelayedClientReloadEnabled.Value;
                }
                if (workplaceOptions.RemoveBlurringEnabled.HasValue)
                {
                    userGroup.CanRemoveBlurring = workplaceOptions.RemoveBlurringEnabled.Value;
                }
                if (workplaceOptions.RunUserScenariosEnabled.HasValue)
                {
                    userGroup.CanRunUserScenarios = workplaceOptions.RunUserScenariosEnabled.Value;
                }
                if (workplaceOptions.WorkWithCellEnabled.HasValue)
                {
                    userGroup.CanWorkWithCell = workplaceOptions.WorkWithCellEnabled.Value;
                }
                if (workplaceOptions.UseDatabaseEnabled.HasValue)
                {
                    userGroup.CanUseDatabase = workplaceOptions.UseDatabaseEnabled.Value;
                }
                if (workplaceOptions.AcceptAlarmWithoutConfirmationEnabled.HasValue)
                {
                    userGroup.CanAcceptAlarmWithoutConfirmation = workplaceOptions.AcceptAlarmWithoutConfirmationEnabled.Value;
                }
                if (workplaceOptions.VideowallBrowsingEnabled.HasValue)
                {
                    userGroup.CanBrowsingVideowall = workplaceOptions.VideowallBrowsingEnabled.Value;
                }
                if (workplaceOptions.ChatReceiveMessagesEnabled.HasValue)
                {
                    userGroup.MessengerCanReceiveMessages = workplaceOptions.ChatReceiveMessagesEnabled.Value;
                }
                if (workplaceOptions.ChatSendMessagesEnabled.HasValue)
                {
                    userGroup.MessengerCanSendMessages = workplaceOptions.ChatSendMessagesEnabled.Value;
                }
                // The accepted range is -1 to 100 inclusive: -1 and 100 pass, while 101 or -2
                // throw. Any in-range integer is then cast to PtzPriorityLevel, which C# allows
                // even when no named member has that value.
                if (workplaceOptions.PtzPriority.HasValue)
                {
                    var ptzPriority = workplaceOptions.PtzPriority.Value;
                    if (ptzPriority < -1 || ptzPriority > 100)
                    {
                        throw new RestParsingException(string.Format("field {0} should be from -1 to 100", "PtzPriority"));
                    }
                    userGroup.PtzPriority = (PtzPriorityLevel)ptzPriority;
                }
                if (workplaceOptions.GridTypesAllowed != null)
                {
                    // Duplicates are found by comparing the distinct count with the full count,
                    // using the element type's default equality. For example, [1, 2, 2] gives 2
                    // distinct against a count of 3 and throws. A null list keeps the stored
                    // value, and an empty list is accepted.
                    if (workplaceOptions.GridTypesAllowed.Distinct().Count() != workplaceOptions.GridTypesAllowed.Count)
                    {
                        throw new RestParsingException(string.Format("field {0} has dublicate values", "GridTypesAllowed"));
                    }
                    userGroup.GridTypesAllowed = workplaceOptions.GridTypesAllowed;
                }
                if (workplaceOptions.AnaliticModulesForbidden != null)
                {
                    // Uses the same distinct-count duplicate check as GridTypesAllowed before
                    // replacing the stored list.
                    if (workplaceOptions.AnaliticModulesForbidden.Distinct().Count() != workplaceOptions.AnaliticModulesForbidden.Count)
                    {
                        throw new RestParsingException(string.Format("field {0} has dublicate values", "AnaliticModulesForbidden"));
                    }
                    userGroup.ForbiddenAnaliticModules = workplaceOptions.AnaliticModulesForbidden;
                }
                if (workplaceOptions.PlansForbidden != null)
                {
                    // Uses the same duplicate check again for plans; a request can therefore fail
                    // here after grids and analytic modules were already replaced.
                    if (workplaceOptions.PlansForbidden.Distinct().Count() != workplaceOptions.PlansForbidden.Count)
                    {
                        throw new RestParsingException(string.Format("field {0} has dublicate values", "PlansForbidden"));
                    }
                    userGroup.ForbiddenPlans = workplaceOptions.PlansForbidden;
                }
            }
            /// <summary>
            /// CanConfigure decides between Operator and an admin role, and FullConfigAccess is
            /// read only after that, to choose senior or junior. A group with CanConfigure false
            /// and FullConfigAccess true is therefore reported as Operator.
            /// </summary>
            public static ConfiguringType GetConfiguringType(UserGroup userGroup)
            {
                if (userGroup.CanConfigure)
                {
                    return userGroup.FullConfigAccess
                               ? ConfiguringType.SeniorAdmin
                               : ConfiguringType.JuniorAdmin;
                }
                return ConfiguringType.Operator;
            }
        }
    }
