    /*
     * Converts stored user groups to REST group objects and applies REST group objects back onto
     * the stored configuration. ToRestGroupDescription gives only id, name and role. ToRestGroup
     * also fills the option blocks chosen by that role and collects channel ids from the config's
     * channel bindings. ModifyConfig finds or creates the group and fills in its id and name. It
     * then passes each option block to RestGroupOptionsApplier in a fixed order, starting with the
     * role, because the later blocks check the group's IsAdmin or IsJuniorAdmin before writing.
     */
    using System;
    using System.Collections.Generic;
    using ConfigStorage.Rest.Configure.Objects.System;
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Rest.Exceptions;
    namespace ConfigStorage.Rest
    {
        internal class RestGroupConverter
        {
            /// <summary>
            /// The role is derived from the group's CanConfigure and FullConfigAccess flags, so it
            /// always matches what ToRestGroup would report.
            /// </summary>
            public RestGroupDescription ToRestGroupDescription(UserGroup userGroup)
            {
                return new RestGroupDescription
                {
                    Id = userGroup.Id,
                    Name = userGroup.Name,
                    ConfiguringType = RestGroupOptionsApplier.GetConfiguringType(userGroup)
                };
            }
            /// <summary>
            /// The role decides which blocks exist. JuniorAdmin gets all four blocks, Operator gets
            /// every block except the junior admin one, and SeniorAdmin gets none of the four, so a
            /// consumer must expect null blocks for that role. All channel id lists start empty and
            /// are filled from the channel bindings after the object is built.
            /// </summary>
            public RestGroup ToRestGroup(UserGroup userGroup, CommonConfig config)
            {
                var configuringType = RestGroupOptionsApplier.GetConfiguringType(userGroup);
                // PtzPriority is exported as a plain int, the inverse of the cast in
                // ModifyWorkplaceOptions, which accepts only -1 to 100 on the way back in.
                var restGroup = new RestGroup
                {
                    Id = userGroup.Id,
                    Name = userGroup.Name,
                    ConfiguringType = configuringType,
                    ConfiguringJuniorAdminOptions = configuringType == ConfiguringType.JuniorAdmin
                        ? new RestGroupConfiguringJuniorAdminOptions
                        {
                            ConfigureChannelsAllowed = new List<Guid>(),
                            ConfigureVideowallEnabled = userGroup.CanConfigureVideowall,
                            ConfigureChannelsEnabled = userGroup.CanConfigureChannels,
                            ConfigureAddChannelsEnabled = userGroup.CanAddCameras,
                            ConfigureModifyChannelsEnabled = userGroup.CanModifyCameras,
                            ConfigureServersEnabled = userGroup.CanConfigureServers,
                            ConfigureRemoveChannelsEnabled = userGroup.CanRemoveChannels
                        }
                        : null,

                    WorkplaceOptions = configuringType != ConfiguringType.SeniorAdmin
                        ? new RestGroupWorkplaceOptions
                        {
                            ShutdownEnabled = userGroup.CanShutdown,
                            ChangeChannelModeEnabledEnabled = userGroup.CanChangeChannelMode,
                            ManageRecEnabled = userGroup.CanManageRec,
                            AccessExpertModeEnabled = userGroup.CanAccessExpertMode,
                            PtzEnabled = userGroup.CanPTZ,
                            ReceiveSoundEnabled = userGroup.CanReceiveSound,
                            TransmitSoundEnabled = userGroup.CanTransmitSound,
                            ReportsEnabled = userGroup.CanAccessReports,
                            AnalystPluginsEditingEnabled = userGroup.CanAccessEditingAnalystPluginsInClient,
                            ConfigurationEnabled = userGroup.CanConfigureWorkplace,
                            ExportVideoToAviEnabled = userGroup.CanExportVideoToAvi,
                            ExportVideoEnabled = userGroup.CanUseArchiveExport,
                            ReceiveMainStreamEnabled = userGroup.CanReceiveMainStream,
                            UnifiedLogEnabled = userGroup.CanAccessUnifiedLog,
                            ArchiveMarksEnabled = userGroup.CanAccessArchiveMarks,
                            InteractiveSearchEnabled = userGroup.CanAccessSearch,
                            UnifiedLogAccessToAllUsersEnabled = userGroup.CanAccessToAllUsersInUnifiedLog,
                            PlansEnabled = userGroup.CanAccessPlans,
                            UnifiedLogForbiddenEventTypes = userGroup.ForbiddenEventTypesInUnifiedLog,
                            ChangePasswordEnabled = userGroup.CanChangePassword,
                            DelayedClientReloadEnabled = userGroup.CanDelayedClientReload,
                            RemoveBlurringEnabled = userGroup.CanRemoveBlurring,
                            RunUserScenariosEnabled = userGroup.CanRunUserScenarios,
                            WorkWithCellEnabled = userGroup.CanWorkWithCell,
                            UseDatabaseEnabled = userGroup.CanUseDatabase,
                            AcceptAlarmWithoutConfirmationEnabled = userGroup.CanAcceptAlarmWithoutConfirmation,
                            CreateViewsEnabled = userGroup.CanCreateViews,
                            VideowallBrowsingEnabled = userGroup.CanBrowsingVideowall,
                            ChatReceiveMessagesEnabled = userGroup.MessengerCanReceiveMessages,
                            ChatSendMessagesEnabled = userGroup.MessengerCanSendMessages,
                            PtzPriority = (int)userGroup.PtzPriority,
                            GridTypesAllowed = userGroup.GridTypesAllowed,
                            AnaliticModulesForbidden = userGroup.ForbiddenAnaliticModules,
                            PlansForbidden = userGroup.ForbiddenPlans
                        }
                        : null,

                    ChannelsAccessOptions = configuringType != ConfiguringType.SeniorAdmin
                        ? new RestGroupChannelsAccessOptions
                        {
                            AllowedOnePermissionForRealtimeAndArchiveEnabled = userGroup.IsOnePermission,
                            ChannelsRealtimeAllowed = new List<Guid>(),
                            ChannelsArchiveAllowed = new List<Guid>(),
                            AccessToNewCameraEnabled = userGroup.CanAccessNewCamera
                        }
                        : null,

                    WebAndMobileOptions = configuringType != ConfiguringType.SeniorAdmin
                        ? new RestGroupWebAndMobileOptions
                        {
                            TranscodedVideoFromMobileServerEnabled = userGroup.CanGetTranscodedVideoFromMobileServer,
                            VideoViaWebEnabled = userGroup.CanAccessVideoViaWeb,
                            MobilePushReceivingEnabled = userGroup.CanReceiveMobilePush
                        }
                        : null,

                    Comment = userGroup.Comment
                };

                // Fulfill all kinds of available channels
                foreach (var keyValuePair in config.ChannelsBindings)
                {
                    // Each binding is tested separately for realtime, archive and configure
                    // access, and the binding key is added to each list that is present. The
                    // null-conditional skips lists that are absent for this role: a SeniorAdmin
                    // collects nothing, and an Operator's configure results are dropped. Ids
                    // appear in the order the bindings enumerate.
                    if (!keyValuePair.Value.IsRealTimeForbidden(userGroup))
                    {
                        restGroup.ChannelsAccessOptions?.ChannelsRealtimeAllowed.Add(keyValuePair.Key);
                    }
                    if (!keyValuePair.Value.IsArchiveForbidden(userGroup))
                    {
                        restGroup.ChannelsAccessOptions?.ChannelsArchiveAllowed.Add(keyValuePair.Key);
                    }
                    if (!keyValuePair.Value.IsConfigureForbidden(userGroup))
                    {
                        restGroup.ConfiguringJuniorAdminOptions?.ConfigureChannelsAllowed.Add(keyValuePair.Key);
                    }
                }

                return restGroup;
            }
            /// <summary>
            /// Applies a partial update: a field left null in the request keeps the stored value,
            /// with the role's side effects handled by RestGroupOptionsApplier.
            /// </summary>
            public void ModifyConfig(CommonConfig config, RestGroup restGroup)
            {
                var userGroup = config.GetGroupById(restGroup.Id);
                // An unknown id gives a new group that starts from default permissions and is
                // added to the config before any request field is copied onto it.
                if (userGroup == null)
                {
                    userGroup = new UserGroup();
                    userGroup.GrantDefaultPermissions();
                    config.AddUserGroup(userGroup);
                }
                // An empty request id keeps the group's current id. For a newly created group, a
                // non-empty request id replaces the group's own id, so the group is stored under
                // the id the caller asked for.
                if (restGroup.Id != Guid.Empty)
                {
                    userGroup.Id = restGroup.Id;
                }
                // Name is required only when neither the stored group nor the request has one, and
                // whitespace counts as missing. An existing group "Guards" updated with the name "
                // " keeps "Guards" and does not throw.
                if (string.IsNullOrWhiteSpace(userGroup.Name) && string.IsNullOrWhiteSpace(restGroup.Name))
                {
                    throw new RestParsingException(string.Format("field {0} is required", "Name"));
                }
                if (!string.IsNullOrWhiteSpace(restGroup.Name))
                {
                    userGroup.Name = restGroup.Name;
                }
                // The role is written before the option blocks, and those blocks check the group's
                // IsAdmin or IsJuniorAdmin before writing.
                RestGroupOptionsApplier.ModifyConfiguringType(config, userGroup, restGroup);
                RestGroupOptionsApplier.ModifyConfiguringJuniorAdminOptions(config, restGroup, userGroup);
                RestGroupOptionsApplier.ModifyWorkplaceOptions(userGroup, restGroup);
                RestGroupOptionsApplier.ModifyChnannelAccessOptions(config, restGroup, userGroup);
                RestGroupOptionsApplier.ModifyWebAndMobileOptions(restGroup, userGroup);
                // Any non-null comment replaces the stored one, even a blank one; only null leaves
                // it unchanged.
                if (restGroup.Comment != null)
                {
                    userGroup.Comment = restGroup.Comment;
                }
            }
        }
    }
