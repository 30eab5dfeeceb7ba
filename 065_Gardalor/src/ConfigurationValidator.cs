/*
 * Checks a whole system configuration and reports each problem as an error or warning notification
 * through two events, while also rewriting parts of the same configuration as it goes.
 * ValidateConfiguration is the single entry point and runs a fixed chain of checks over licenses,
 * user groups, users, objects, channel bindings, streams, servers, editions and analysts. Several
 * steps change the shared CommonConfig: channels get rebound to a lone regular server, bindings to
 * video analytics servers are cleared, the stored system edition is replaced, and some channel
 * flags and stream types are overwritten. Later checks read what earlier ones wrote, so the call
 * order in ValidateConfiguration matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor;
using Gardalor.CameraAnalytics;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.ClientServer.Config;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.PlatformDependent;
using Gardalor.Scenario;
using Gardalor.Tour;
using HeatMaps.Logic;
using GeneralEditorStrings = Localization.Strings.Configurator.GeneralEditor;

/// <summary>
/// Проверка конфигурации системы с уведомлениями об ошибках и предупреждениях.
/// </summary>
public class ConfigurationValidator
{
    #region Constants

    /// <summary>
    /// Bit masks tested against a device type's capability flags in CheckChannelStreams; a channel
    /// counts as having extra streams if either bit is set.
    /// </summary>
    private const long AlternativeStreamsCapability = 4L;
    private const long SecondaryStreamsCapability = 0x400000L;

    /// <summary>
    /// Analyst ids that CheckChannelAnalysts matches against a channel's attached analysts to run
    /// analyst-specific checks.
    /// </summary>
    private static readonly Guid LprAnalystId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
    private static readonly Guid HeatMapAnalystId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");
    private static readonly Guid PeopleCounter3DAnalystId = new Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B");
    private static readonly Guid CrowdCounterAnalystId = new Guid("65051ABD-6493-4078-A187-628A1E04FCEF");

    #endregion

    #region Fields

    /// <summary>
    /// The configuration being checked and also modified; protected, so subclasses work on the same
    /// instance.
    /// </summary>
    protected readonly CommonConfig CommonConfig;

    /// <summary>
    /// Rights of the group passed in; IsAdmin and CanConfigureServers decide whether channels may
    /// be rebound and whether automatic server binding runs.
    /// </summary>
    private readonly UserGroup _userGroup;
    /// <summary>
    /// Feature switches read by CanRebindChannel and the PTZ priority warning.
    /// </summary>
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;
    /// <summary>
    /// Binding service used only when the group cannot configure servers and there is more than one
    /// server.
    /// </summary>
    private readonly IChannelBindingService _licChannelsToServersAutoBinder;

    #endregion

    #region Events

    /// <summary>Обнаружена ошибка конфигурации.</summary>
    public event Action<NotificationInfo> ErrorOccurred;

    /// <summary>Обнаружено предупреждение по конфигурации.</summary>
    public event Action<NotificationInfo> WarningOccurred;

    #endregion

    #region Constructors

    /// <summary>
    /// Stores the dependencies without checking them for null; nothing is validated until
    /// ValidateConfiguration is called.
    /// </summary>
    public ConfigurationValidator(CommonConfig commonConfig,
                                  UserGroup userGroup,
                                  DisabledFeaturesInfo disabledFeaturesInfo,
                                  IChannelBindingService licChannelsToServersAutoBinder)
    {
        CommonConfig = commonConfig;
        _userGroup = userGroup;
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _licChannelsToServersAutoBinder = licChannelsToServersAutoBinder;
    }

    #endregion

    #region Public functions

    /// <summary>
    /// Проверяет конфигурацию.
    /// </summary>
    public void ValidateConfiguration()
    {
        // Stops the whole validation if any server has no license parameters, because later steps
        // read server.LicParams, for example MaxCameras in BindChannelsToSingleServer and the
        // edition checks.
        if (!CheckLicensesInstalled())
            return;

        CheckLicensesCompatibility(CommonConfig);
        VerifyFaceLicencesForUltraChannels(CommonConfig);

        // Group names are checked before users, and users before view rights; each step only
        // raises notifications and does not depend on the others' results.
        CheckUserGroups();
        CheckUsers();
        CheckViewRights();

        // Zero channels is only a warning, while zero servers below is an error.
        if (CommonConfig.ChannelsConfig.SecChannelsCount == 0)
            AddWarning(NotificationInitiatorType.Camera, GeneralEditorStrings.ZeroChannelsCount);

        if (CommonConfig.ServersCount == 0)
            AddError(NotificationInitiatorType.Server, GeneralEditorStrings.ZeroServersCount);

        // Empty objects are reported before any rebinding, so the warning reflects the
        // configuration as loaded.
        CheckEmptyObjects();
        // Rebinding runs before CheckChannelBindings so that the binding checks see the rewritten
        // bindings rather than the original ones.
        BindChannelsToSingleServer();

        // The same condition guards CheckUnbindedChannels at the end of CheckChannelBindings, so
        // automatic binding and its follow-up check always run together.
        if (!_userGroup.CanConfigureServers && CommonConfig.ServersCount > 1)
            _licChannelsToServersAutoBinder.BindChannelsToServersAutomatic();

        // CheckChannelStreams runs before CheckChannelBindings, which overwrites AnalyseStreamType
        // for channels without alternative streams, so the stream warnings use the stored analysis
        // stream.
        CheckChannelStreams();
        CheckChannelBindings();
        // Runs after CheckChannelBindings has cleared IsReplicationServer on every video analytics
        // server, so those servers are never reported as empty replication servers.
        CheckReplicationServers();
        CheckLegacyWindowsServers();
        // The edition check may overwrite CommonConfig.SystemEdition before CheckServersChannels
        // evaluates per-server license errors.
        CheckSystemEdition();
        CheckServersChannels();
    }

    #endregion

    #region Private functions

    #region Notifications

    /// <summary>
    /// Builds an error notification and raises ErrorOccurred; with no subscriber the notification
    /// is dropped, but validation and its changes to the configuration still go on.
    /// </summary>
    private void AddError(NotificationInitiatorType initiatorType, string message, string initiatorName = null)
    {
        var notification = new NotificationInfo(NotificationType.Error, initiatorType, initiatorName, message);
        ErrorOccurred?.Invoke(notification);
    }

    /// <summary>
    /// Same as AddError but raises WarningOccurred with the warning type.
    /// </summary>
    private void AddWarning(NotificationInitiatorType initiatorType, string message, string initiatorName = null)
    {
        var notification = new NotificationInfo(NotificationType.Warning, initiatorType, initiatorName, message);
        WarningOccurred?.Invoke(notification);
    }

    #endregion

    #region Licenses

    /// <summary>
    /// Reports every server without license parameters, not just the first, and returns false if at
    /// least one was found; with no servers it returns true.
    /// </summary>
    private bool CheckLicensesInstalled()
    {
        bool licenseMissing = false;
        foreach (SecServer server in CommonConfig.Servers)
        {
            if (server.LicParams == null)
            {
                licenseMissing = true;
                AddError(NotificationInitiatorType.License,
                         string.Format("{0} ({1}) : {2}", server.Name, server.Ip, Localization.Strings.StatusInfo.MainWindow.LicenseNotInstalled));
            }
        }

        return !licenseMissing;
    }

    /// <summary>
    /// Compares every server, the first one included, against the first server's license
    /// parameters; with an empty server list the loop body never runs, so the null result of
    /// FirstOrDefault is never used.
    /// </summary>
    private void CheckLicensesCompatibility(CommonConfig commonConfig)
    {
        SecServer firstServer = commonConfig.Servers.FirstOrDefault();
        foreach (SecServer server in commonConfig.Servers)
        {
            // Each incompatible server produces its own error, named after that server.
            if (!LicenseParamsComparer.AreLicParamsCompatible(firstServer.LicParams, server.LicParams))
            {
                AddError(NotificationInitiatorType.License,
                         string.Format(GeneralEditorStrings.DifferentLicenseParamsError, server.Name),
                         server.Name);
            }
        }
    }

    /// <summary>
    /// Only runs the per-channel checks when the configuration does not fit the Ultra license as a
    /// whole.
    /// </summary>
    private void VerifyFaceLicencesForUltraChannels(CommonConfig commonConfig)
    {
        if (UltraLicenseChecker.IsConfigApplicableToUltraLicense(commonConfig))
            return;

        // For each channel the helper returns, up to three errors may be raised, one for each of
        // the listed analyst ids that is attached to it.
        foreach (SecChannel channel in UltraLicenseChecker.GetChannelsOnUltraLicenseWithFace(commonConfig))
        {
            AddLicenseCountErrorIfNeed(channel, "74C3C7B3-21CC-440D-9AE4-8A041EADC240", Localization.Strings.FaceRecognitionPlugin.Reports.TitleLight);
            AddLicenseCountErrorIfNeed(channel, "F5F3730A-715B-402D-A660-EAAE2832A613", Localization.Strings.FaceRecognitionPlugin.Reports.TitleComplete);
            AddLicenseCountErrorIfNeed(channel, "BB3B38A2-22D4-41B1-A577-32F2CF109F2B", Localization.Strings.Plugins.FaceRecognitionVisitorStatistics.PluginName);
        }
    }

    /// <summary>
    /// Raises the error only when the analyst with the given id is attached to the channel; the
    /// analyst name is passed separately so the message can name it.
    /// </summary>
    private void AddLicenseCountErrorIfNeed(SecChannel channel, string analystId, string analystName)
    {
        if (!channel.IsAttachedAnalyst(analystId))
            return;

        AddError(NotificationInitiatorType.Camera,
                 string.Format(GeneralEditorStrings.NewUltraError, analystName),
                 channel.Name);
    }

    /// <summary>
    /// Works out the system edition from the servers' licenses and stores it only if every server's
    /// license edition fits it; otherwise one error is raised and the stored edition stays as it
    /// was.
    /// </summary>
    private void CheckSystemEdition()
    {
        bool editionsCompatible = true;
        // With no servers this initial value is written back unchanged.
        SystemEditions systemEdition = CommonConfig.SystemEdition;

        if (CommonConfig.ServersCount > 0)
        {
            // The first server's license decides the edition by default.
            systemEdition = LicenseCheckHelper.DetermineSystemEdition(CommonConfig.Servers.First().LicParams);

            // The first server's NVR edition is raised to Standard when the stored edition is
            // Standard or Unknown and any server has a Standard license, e.g. servers [NVR,
            // Standard] with stored Unknown give Standard.
            if (systemEdition == SystemEditions.NVR &&
                (CommonConfig.SystemEdition == SystemEditions.Standard || CommonConfig.SystemEdition == SystemEditions.Unknown))
            {
                if (CommonConfig.Servers.Any(server => LicenseCheckHelper.DetermineSystemEdition(server.LicParams) == SystemEditions.Standard))
                    systemEdition = SystemEditions.Standard;
            }

            foreach (SecServer server in CommonConfig.Servers)
            {
                SystemEditions serverEdition = LicenseCheckHelper.DetermineSystemEdition(server.LicParams);
                // The loop stops at the first mismatch, so at most one edition error is reported
                // however many servers disagree.
                if (!IsLicenseEditionsCompatible(systemEdition, serverEdition))
                {
                    editionsCompatible = false;
                    AddError(NotificationInitiatorType.License, string.Format(GeneralEditorStrings.LicenceParamsError));
                    break;
                }
            }
        }

        if (editionsCompatible)
            CommonConfig.SystemEdition = systemEdition;
    }

    /// <summary>
    /// Editions match when they are equal, or when both are Standard or NVR; e.g. system NVR with
    /// server Standard is compatible, while system Standard with server ML is not.
    /// </summary>
    private bool IsLicenseEditionsCompatible(SystemEditions systemEdition, SystemEditions serverLicenseEdition)
    {
        if (systemEdition == serverLicenseEdition)
            return true;

        bool isSystemEditionExtended = systemEdition == SystemEditions.Standard || systemEdition == SystemEditions.NVR;
        bool isServerEditionExtended = serverLicenseEdition == SystemEditions.Standard || serverLicenseEdition == SystemEditions.NVR;

        return isSystemEditionExtended && isServerEditionExtended;
    }

    #endregion

    #region Users and groups

    /// <summary>
    /// An empty group list raises an error, but the loop below still runs and does nothing.
    /// </summary>
    private void CheckUserGroups()
    {
        if (CommonConfig.UserGroups.Count() == 0)
            AddError(NotificationInitiatorType.UserOrGroup, GeneralEditorStrings.NoGroupsFoundError);

        // Maps each valid group name to how many repeats were seen; only names that pass the blank
        // and character checks are counted.
        var groupNameCounts = new Dictionary<string, int>();
        foreach (UserGroup group in CommonConfig.UserGroups)
        {
            if (string.IsNullOrWhiteSpace(group.Name))
            {
                AddError(NotificationInitiatorType.UserOrGroup, GeneralEditorStrings.EmptyGroupNameFound);
            }
            else if (!IsGroupNameValid(group.Name))
            {
                AddError(NotificationInitiatorType.UserOrGroup, string.Format(GeneralEditorStrings.IncorrectGroupName, group.Name));
            }
            else if (groupNameCounts.ContainsKey(group.Name))
            {
                // The post-increment reads the old count, so only the second occurrence reports:
                // the first adds 0, the second reads 0 and stores 1, the third reads 1, giving one
                // error per duplicated name.
                if (groupNameCounts[group.Name]++ == 0)
                    AddError(NotificationInitiatorType.UserOrGroup, string.Format(GeneralEditorStrings.GroupsDuplicatesFound, group.Name));
            }
            else
            {
                groupNameCounts.Add(group.Name, 0);
            }
        }
    }

    /// <summary>
    /// Validates user names, finds duplicate names, checks that each user has a group, and requires
    /// at least one user able to change the configuration.
    /// </summary>
    private void CheckUsers()
    {
        bool hasConfigurator = false;
        var reportedDuplicates = new List<string>();

        foreach (User user in CommonConfig.Users)
        {
            // Users with a blank name skip the name checks but still go through the group check
            // below.
            if (!string.IsNullOrWhiteSpace(user.Name))
            {
                if (NameValidator.IsInvalidName(user.Name))
                {
                    AddError(NotificationInitiatorType.UserOrGroup, string.Format(GeneralEditorStrings.IncorrectUsername, user.Name));
                }
                else if (CommonConfig.Users.Any(other => other.Name == user.Name && other.Id != user.Id && other.IsExternal == user.IsExternal) &&
                         !reportedDuplicates.Contains(user.Name))
                {
                    AddError(NotificationInitiatorType.UserOrGroup, string.Format(GeneralEditorStrings.UsersDuplicatesFound, user.Name));
                    reportedDuplicates.Add(user.Name);
                }
            }

            if (user.Group == null)
            {
                AddError(NotificationInitiatorType.UserOrGroup, string.Format(GeneralEditorStrings.UserWithoutGroupFound, user.Name), user.Name);
            }
            else if (!user.IsExternal && user.Group.IsAdmin && user.Group.CanConfigure && !user.IsBlocked)
            {
                hasConfigurator = true;
            }
        }

        if (!hasConfigurator)
            AddError(NotificationInitiatorType.UserOrGroup, GeneralEditorStrings.NobodyCanChangeConfig);
    }

    /// <summary>
    /// Warns for each group that cannot create views and has none, since its users would have no
    /// view to use.
    /// </summary>
    private void CheckViewRights()
    {
        foreach (UserGroup group in CommonConfig.UserGroups)
        {
            if (!group.CanCreateViews && !CommonConfig.AreViewsExistForUserGroup(group.Id))
                AddWarning(NotificationInitiatorType.UserOrGroup, GeneralEditorStrings.UserWithoutRightToCreateViews, group.Name);
        }
    }

    /// <summary>
    /// Accepts letters, digits, underscore, hyphen, dot and space; an empty string passes, but
    /// blank names are already filtered out before this is called.
    /// </summary>
    private static bool IsGroupNameValid(string name)
    {
        return name.All(symbol => char.IsLetter(symbol) ||
                                  symbol == '_' ||
                                  char.IsDigit(symbol) ||
                                  symbol == '-' ||
                                  symbol == '.' ||
                                  symbol == ' ');
    }

    #endregion

    #region Objects and bindings

    /// <summary>
    /// Warns about each object with no channels; objects without a name are counted but not
    /// reported.
    /// </summary>
    private void CheckEmptyObjects()
    {
        List<string> emptyObjects = CommonConfig.ChannelsConfig.SecObjects
                                                .Where(secObject => secObject.ChannelsCount == 0)
                                                .Select(secObject => secObject.Name)
                                                .ToList();

        foreach (string objectName in emptyObjects.Where(name => name != null))
        {
            AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.EmptyObjectsWillRemove, objectName));
        }
    }

    /// <summary>
    /// When exactly one regular (non video analytics) server exists, moves rebindable channels onto
    /// it and drops their reserved and replication bindings; with zero or several regular servers
    /// it does nothing.
    /// </summary>
    private void BindChannelsToSingleServer()
    {
        int regularServersCount = CommonConfig.Servers.Count(server => !SecServerExtensions.IsVideoAnalyticsServer(server));
        if (regularServersCount != 1)
            return;

        // Video analytics servers are whatever remains after removing the regular one from the
        // total.
        int videoAnalyticsServersCount = CommonConfig.ServersCount - regularServersCount;
        SecServer regularServer = CommonConfig.Servers.First(server => !SecServerExtensions.IsVideoAnalyticsServer(server));
        int enabledChannelsCount = 0;

        foreach (Guid channelId in CommonConfig.ChannelsBindings.Keys)
        {
            if (!CanRebindChannel(channelId))
                continue;

            // Only enabled channels count against the license; disabled channels are rebound
            // without being counted.
            if (!CommonConfig.ChannelsConfig.GetChannel(channelId).IsDisabled)
            {
                enabledChannelsCount++;
                // The limit is checked before binding, so the channel that goes over it and all
                // later ones are left as they were; e.g. MaxCameras 2 with three enabled channels
                // rebinds two and stops at the third.
                if (enabledChannelsCount > regularServer.LicParams.MaxCameras)
                {
                    AddError(NotificationInitiatorType.Camera, GeneralEditorStrings.ChannelsCountLimit);
                    break;
                }
            }

            CommonConfig.BindChannelToServer(channelId, regularServer.Id);
            CommonConfig.UnbindChannelFromReservedServer(channelId);
            CommonConfig.UnbindChannelFromReplicationServer(channelId);

            // The video analytics binding is cleared only when no video analytics server exists at
            // all.
            if (videoAnalyticsServersCount == 0)
                CommonConfig.UnbindChannelFromVideoAnalyticsServer(channelId);
        }
    }

    /// <summary>
    /// A channel may be rebound when server configuration is disabled or the group is admin;
    /// otherwise only when it is not yet bound to any server.
    /// </summary>
    private bool CanRebindChannel(Guid channelId)
    {
        if (_disabledFeaturesInfo.IsServerConfigurationDisabled())
            return true;

        if (_userGroup.IsAdmin)
            return true;

        return CommonConfig.ChannelsBindings[channelId].ServerId == Guid.Empty;
    }

    /// <summary>
    /// Walks every bound channel once to check names, addresses, multicast groups, configuration
    /// state and server bindings, collecting data for the grouped reports after the loop; it also
    /// clears invalid bindings and overwrites some channel fields.
    /// </summary>
    private void CheckChannelBindings()
    {
        var replicationServersByServer = new Dictionary<Guid, List<Guid>>();
        var channelsByAddress = new Dictionary<string, List<string>>();
        var channelsByMulticastGroup = new Dictionary<string, List<string>>();
        var channelsWithoutMulticastGroup = new List<SecChannel>();

        // This query is lazy and is enumerated twice, once to reset the flag and once to collect
        // ids.
        IEnumerable<SecServer> videoAnalyticsServers = CommonConfig.Servers.Where(server => SecServerExtensions.IsVideoAnalyticsServer(server));
        foreach (SecServer server in videoAnalyticsServers)
        {
            // Video analytics servers are forced off replication duty before
            // CheckReplicationServers runs.
            server.IsReplicationServer = false;
        }

        List<Guid> videoAnalyticsServerIds = videoAnalyticsServers.Select(server => server.Id).ToList();

        foreach (Guid channelId in CommonConfig.ChannelsBindings.Keys)
        {
            ChannelBindings bindings = CommonConfig.ChannelsBindings[channelId];
            SecChannel channel = CommonConfig.ChannelsConfig.GetChannel(channelId);

            if (NameValidator.IsInvalidChannelName(channel.Name))
                AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.UncorrectChannelName, channel.Name), channel.Name);

            List<string> sameAddressChannels;
            // Addresses and multicast groups are lower-cased, so keys differing only in letter
            // case count as the same.
            string address = channel.Ip.ToLower();
            if (!channelsByAddress.TryGetValue(address, out sameAddressChannels))
            {
                sameAddressChannels = new List<string>();
                channelsByAddress.Add(address, sameAddressChannels);
            }

            // Channels of multi-channel servers are left out, so they never trigger the
            // equal-address warning, although their address key is still created.
            if (!channel.IsMultiChannelServer)
                sameAddressChannels.Add(channel.Name);

            if (channel.MulticastEnabled)
            {
                // Multicast channels without a group are collected and reported together in one
                // error after the loop.
                if (string.IsNullOrEmpty(channel.MulticastGroup))
                {
                    channelsWithoutMulticastGroup.Add(channel);
                }
                else
                {
                    List<string> sameGroupChannels;
                    string multicastGroup = channel.MulticastGroup.ToLower();
                    if (!channelsByMulticastGroup.TryGetValue(multicastGroup, out sameGroupChannels))
                    {
                        sameGroupChannels = new List<string>();
                        channelsByMulticastGroup.Add(multicastGroup, sameGroupChannels);
                    }
                    sameGroupChannels.Add(channel.Name);
                }
            }

            if (!channel.IsDisabled && !channel.IsConfigured)
                AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.UncorrectConfiguredChannel, channel.Name), channel.Name);

            if (bindings.ServerId == Guid.Empty && !channel.IsDisabled)
                AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.UnbindedChannelFound, channel.Name), channel.Name);

            // A primary binding to a video analytics server is an error, whereas reserved and
            // replication bindings to such servers are silently cleared below.
            if (!channel.IsDisabled && videoAnalyticsServerIds.Contains(bindings.ServerId))
            {
                string channelName = CommonConfig.ChannelsConfig.GetChannel(channel.Id).Name;
                string serverName = CommonConfig.GetServerName(bindings.ServerId);
                AddError(NotificationInitiatorType.Camera,
                         string.Format(GeneralEditorStrings.VideoAnalyticsServerErrorGeneralBinding, serverName),
                         channelName);
            }

            if (!channel.IsDisabled && videoAnalyticsServerIds.Contains(bindings.ReservedServerId))
                bindings.ReservedServerId = Guid.Empty;

            if (!channel.IsDisabled && videoAnalyticsServerIds.Contains(bindings.ReplicationServerId))
                bindings.ReplicationServerId = Guid.Empty;

            // Any video analytics binding that does not point to a known video analytics server is
            // reset to Guid.Empty.
            if (!channel.IsDisabled && !videoAnalyticsServerIds.Contains(bindings.VideoAnalyticsServerId))
                bindings.VideoAnalyticsServerId = Guid.Empty;

            // Primary and reserved server must differ; two empty ids are not reported.
            if (!channel.IsDisabled && bindings.ServerId != Guid.Empty && bindings.ServerId == bindings.ReservedServerId)
                AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.ChannelServersSettingsError, channel.Name));

            // Records each distinct replication server per primary server; more than one for the
            // same primary server is reported after the loop.
            if (!channel.IsDisabled && bindings.ServerId != Guid.Empty && bindings.ReplicationServerId != Guid.Empty)
            {
                if (!replicationServersByServer.ContainsKey(bindings.ServerId))
                    replicationServersByServer.Add(bindings.ServerId, new List<Guid>());

                if (!replicationServersByServer[bindings.ServerId].Contains(bindings.ReplicationServerId))
                    replicationServersByServer[bindings.ServerId].Add(bindings.ReplicationServerId);
            }

            if (!channel.IsDisabled)
            {
                // Event-driven recording without motion detection warns unless both the sound
                // detector and sound are on, since then no event source remains.
                if (channel.ArchiveEnabled && channel.ArchiveMode == ChannelArchiveModes.OnEvents && !channel.IsMotionDetectorEnabled)
                {
                    if (!channel.SoundDetectorEnable || !channel.IsSoundOn)
                        AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.ChannelRecordingSettingsError, channel.Name), channel.Name);
                }

                if (channel.IsPTZ && !channel.IsProxyEnabled && !_disabledFeaturesInfo.IsPtzPriorityDisabled())
                    AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.PriorityPtzWarning, channel.Name), channel.Name);
            }

            // Runs for disabled channels too: without alternative streams, analysis always uses
            // the archive stream.
            if (!channel.UseAlternativeStreams)
                channel.AnalyseStreamType = channel.ArchiveStreamType;
        }

        if (!_userGroup.CanConfigureServers && CommonConfig.ServersCount > 1)
            _licChannelsToServersAutoBinder.CheckUnbindedChannels();

        // Each address shared by two or more counted channels raises one warning listing them all.
        foreach (KeyValuePair<string, List<string>> item in channelsByAddress)
        {
            if (item.Value.Count > 1)
            {
                AddWarning(NotificationInitiatorType.Camera,
                           string.Format(GeneralEditorStrings.ChannelsWithEqualAddrsFound, JoinQuoted(item.Value), item.Key));
            }
        }

        // Shared multicast groups are errors, unlike shared addresses, which are only warnings.
        foreach (KeyValuePair<string, List<string>> item in channelsByMulticastGroup)
        {
            if (item.Value.Count > 1)
            {
                AddError(NotificationInitiatorType.Camera,
                         string.Format(GeneralEditorStrings.ChannelsWithEqualMulticastGroupFound, JoinQuoted(item.Value), item.Key));
            }
        }

        if (channelsWithoutMulticastGroup.Count > 0)
        {
            string channelNames = JoinQuoted(channelsWithoutMulticastGroup.Select(channel => channel.Name));
            // The initiator name is set only when exactly one channel lacks a group; with several
            // it stays null.
            string initiatorName = channelsWithoutMulticastGroup.Count == 1 ? channelsWithoutMulticastGroup[0].Name : null;

            AddError(NotificationInitiatorType.Camera,
                     string.Format(GeneralEditorStrings.ChannelsWithoutMulticastGroup, channelNames),
                     initiatorName);
        }

        foreach (KeyValuePair<Guid, List<Guid>> item in replicationServersByServer)
        {
            if (item.Value.Count > 1)
            {
                string serverName = CommonConfig.GetServerName(item.Key);
                string message = string.Format(GeneralEditorStrings.ReplicationBindingErrors, serverName);
                AddError(NotificationInitiatorType.Server, message, serverName);
            }
        }
    }

    /// <summary>
    /// Wraps each name in double quotes and joins them with a comma and space, e.g. A and B become
    /// "A", "B".
    /// </summary>
    private static string JoinQuoted(IEnumerable<string> names)
    {
        return string.Join(", ", names.Select(name => "\"" + name + "\""));
    }

    #endregion

    #region Channels

    /// <summary>
    /// Checks stream and analysis settings of each enabled channel; any exception during one
    /// channel's checks, such as a failed registry lookup, is logged and the loop moves on to the
    /// next channel.
    /// </summary>
    private void CheckChannelStreams()
    {
        foreach (SecChannel channel in CommonConfig.ChannelsConfig.SecChannels)
        {
            try
            {
                if (channel.IsDisabled)
                    continue;

                DevType_RegInfo deviceType = ClientPluginRegistry.GetInstance().DeviceTypes[channel.DevTypeId];
                long capabilities = (long)deviceType.Capabilities;
                bool hasAlternativeStreams = (capabilities & AlternativeStreamsCapability) != 0;

                // Only devices with secondary or alternative streams get the stream warnings; the
                // rotation and perspective checks below apply to every enabled channel.
                if ((capabilities & SecondaryStreamsCapability) != 0 || hasAlternativeStreams)
                {
                    if (!channel.UseAlternativeStreams)
                    {
                        if (!AlternativeStreamSupport.IsWarningSuppressed())
                            AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.NoAltStreams, channel.Name), channel.Name);
                    }
                    else if (channel.IsMotionDetectorEnabled)
                    {
                        // With analysis on the main stream, a warning is raised only if motion
                        // detection has neither an analyst nor camera-side detection to justify
                        // it.
                        if (channel.AnalyseStreamType == StreamTypes.Main)
                        {
                            if (!channel.IsAttachedAnyAnalyst() && !channel.IsCamMDEnabled)
                                AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.WrongAnalyseMainStream, channel.Name), channel.Name);
                        }
                        else if (channel.IsAttachedAnyAnalyst())
                        {
                            AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.WrongAnalyseAltStream, channel.Name), channel.Name);
                        }
                    }
                }

                // Rotation is read from the settings of the stream used for analysis.
                if (channel.IsAttachedAnyAnalyst() && channel.StreamsSettings[channel.AnalyseStreamType].RotationMode != 0)
                    AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.RotationWarning, channel.Name), channel.Name);

                if (channel.PerspectiveEnable && channel.PerspectiveSettings == null)
                    AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.PerspectiveNotSet, channel.Name), channel.Name);
            }
            catch (Exception ex)
            {
                ErrorLogger.ReportException(ex, "fdllgllfg;;fg");
            }
        }
    }

    /// <summary>
    /// For each server, reports its license errors and then checks every channel whose primary
    /// binding is that server; channels bound to no known server are not visited here.
    /// </summary>
    private void CheckServersChannels()
    {
        foreach (SecServer server in CommonConfig.Servers)
        {
            foreach (string licenseError in LicenseCheckHelper.GetLicErrorsForServer(server.LicParams, CommonConfig, server.Id))
            {
                AddError(NotificationInitiatorType.License, licenseError);
            }

            foreach (Guid channelId in CommonConfig.ChannelsBindings.Keys)
            {
                if (CommonConfig.ChannelsBindings[channelId].ServerId != server.Id)
                    continue;

                SecChannel channel = CommonConfig.ChannelsConfig.GetChannel(channelId);
                // Registrator and analyst checks cover enabled channels only, while maps, event
                // handlers and tours below are checked for disabled ones too.
                if (!channel.IsDisabled)
                {
                    // A registrator-only channel may not record, detect motion or carry analysts.
                    if (channel.IsOnlyRegistratorChannel &&
                        (channel.ArchiveEnabled || channel.IsMotionDetectorEnabled || channel.AttachedAnalysts.Count > 0))
                    {
                        AddError(NotificationInitiatorType.License,
                                 string.Format(GeneralEditorStrings.IncorrectConfiguredRegistratorChannel, channel.Name),
                                 channel.Name);
                    }

                    if (channel.AttachedAnalysts != null)
                        CheckChannelAnalysts(server, channelId, channel);
                }

                CheckChannelMaps(channelId);
                CheckChannelEventHandlers(channel);
                CheckChannelTours(channel);
            }
        }

        // Map templates do not depend on the server, so they are checked once.
        foreach (SecMapsSwitcher mapsSwitcher in CommonConfig.SecMapsSwitchers)
        {
            // Blank names are checked first, so a template is reported for at most one of the two
            // problems.
            if (string.IsNullOrWhiteSpace(mapsSwitcher.Name))
                AddError(NotificationInitiatorType.Other, string.Format(GeneralEditorStrings.EmptyTemplateNameFound, mapsSwitcher.Name));
            else if (mapsSwitcher.Maps.Count == 0)
                AddError(NotificationInitiatorType.Other, string.Format(GeneralEditorStrings.EmptyTemplateError, mapsSwitcher.Name));
        }
    }

    /// <summary>
    /// Runs the interoperability check, then analyst-specific checks for each attached analyst,
    /// then the stream check, and finally clears legacy flags whose main feature is off.
    /// </summary>
    private void CheckChannelAnalysts(SecServer server, Guid channelId, SecChannel channel)
    {
        CheckAnalystInteroperability(channel);

        foreach (Guid analystId in channel.AttachedAnalysts)
        {
            if (analystId == LprAnalystId)
            {
                CheckLprSettings(channelId, analystId);
            }
            else if (analystId == HeatMapAnalystId)
            {
                if (IsHeatMapAutoSaveMisconfigured(channelId))
                {
                    string message = string.Format(GeneralEditorStrings.HeatMapAutoSaveError, channel.Name);
                    AddError(NotificationInitiatorType.Camera, message, channel.Name);
                }
            }
            else if (analystId == PeopleCounter3DAnalystId)
            {
                // The 3D people counter is rejected on servers whose license edition is ML or NVR.
                SystemEditions serverEdition = LicenseCheckHelper.DetermineSystemEdition(server.LicParams);
                if (serverEdition == SystemEditions.ML)
                    AddError(NotificationInitiatorType.License, GeneralEditorStrings.PC3DMLLicense);

                if (serverEdition == SystemEditions.NVR)
                    AddError(NotificationInitiatorType.License, GeneralEditorStrings.PC3DNVRLicense);
            }
            else if (analystId == CrowdCounterAnalystId && !channel.PerspectiveEnable)
            {
                string message = string.Format(GeneralEditorStrings.CrowdCounterNoPerspective, channel.Name);
                AddError(NotificationInitiatorType.Camera, message, channel.Name);
            }

            // Runs for every attached analyst, including those matched above.
            CheckPluginRequiredSettings(channel.Id, analystId);
        }

        CheckStreamTypesForAnalyzeAndArchive(channel);

        // Legacy interactive search and legacy face detection are switched off whenever the
        // corresponding main feature is off.
        if (!channel.IsInteractiveSearchEnabled)
            channel.IsLegacyInteractiveSearchEnabled = false;

        if (!channel.IsFaceDetectorEnabled)
            channel.IsLegacyFaceDetectorEnabled = false;
    }

    /// <summary>
    /// Removes the channel from any map where its position does not fit the map's grid; e.g. with
    /// capacity 4, index 4 is removed while 0 to 3 stay.
    /// </summary>
    private void CheckChannelMaps(Guid channelId)
    {
        foreach (SecMap map in CommonConfig.SecMaps)
        {
            ChannelBindings bindings = CommonConfig.ChannelsBindings[channelId];
            int capacity = GridTypesHelper.TypeCapacity(map.GridType);

            if (bindings.MapContainsSecMap(map) && bindings.MapIndexBySecMap(map) >= capacity)
                bindings.MapRemoveSecMap(map);
        }
    }

    /// <summary>
    /// Reports unconfigured conditions and actions in the channel's event handlers, naming the
    /// action type and event from the plugin registry.
    /// </summary>
    private void CheckChannelEventHandlers(SecChannel channel)
    {
        var registry = ClientPluginRegistry.GetInstance();

        foreach (KeyValuePair<Guid, List<ScenarioAction>> handler in channel.EventHandlers)
        {
            foreach (ScenarioAction scenarioAction in handler.Value)
            {
                // The action name comes from the GUID of the action's runtime type, and the event
                // name from the handler's key.
                string actionName = registry.ServerActionTypes[scenarioAction.Action.GetType().GUID].Name;
                string eventName = registry.EventDescriptions[handler.Key].GUIName;

                foreach (ScenarioCondition condition in scenarioAction.Conditions)
                {
                    // Each unconfigured condition gives its own error, so one action can produce
                    // several.
                    if (!condition.IsConfigured)
                    {
                        AddError(NotificationInitiatorType.Camera,
                                 string.Format(GeneralEditorStrings.ActionConditionError, actionName, eventName, channel.Name),
                                 channel.Name);
                    }
                }

                if (!scenarioAction.Action.IsConfigurated)
                {
                    AddError(NotificationInitiatorType.Camera,
                             string.Format(GeneralEditorStrings.UnconfiguredActionError, actionName, eventName, channel.Name),
                             channel.Name);
                }
            }
        }
    }

    /// <summary>
    /// Checks PTZ tours: a blank name is an error, a tour without states is a warning, and
    /// otherwise each state is checked.
    /// </summary>
    private void CheckChannelTours(SecChannel channel)
    {
        foreach (PtzTour tour in channel.PTZTours)
        {
            if (string.IsNullOrWhiteSpace(tour.Name))
            {
                AddError(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.EmptyTourNameError, channel.Name), channel.Name);
            }
            else if (!tour.States.Any())
            {
                AddWarning(NotificationInitiatorType.Camera, string.Format(GeneralEditorStrings.UncofiguredTourFound, tour.Name, channel.Name), channel.Name);
            }
            else
            {
                foreach (PtzTourState state in tour.States)
                {
                    // Only the first failing rule is reported per state; a negative preset hides
                    // any interval problem.
                    if (state.PresetNum < 0)
                    {
                        AddError(NotificationInitiatorType.Camera,
                                 string.Format(GeneralEditorStrings.IncorrectTourPresetNum, tour.Name, channel.Name),
                                 channel.Name);
                    }
                    else if (state.StayingInterval <= 1)
                    {
                        AddError(NotificationInitiatorType.Camera,
                                 string.Format(GeneralEditorStrings.IncorrectTourStayingInterval, state.PresetNum, tour.Name, channel.Name),
                                 channel.Name);
                    }
                }
            }
        }
    }

    #endregion

    #region Servers

    /// <summary>
    /// Reports each server flagged for replication that has no replication channels; a null list
    /// counts as empty.
    /// </summary>
    private void CheckReplicationServers()
    {
        foreach (SecServer server in CommonConfig.Servers)
        {
            if (!server.IsReplicationServer)
                continue;

            List<SecChannel> replicationChannels = CommonConfig.GetReplicationChannels(server.Id);
            if (replicationChannels == null || replicationChannels.Count < 1)
            {
                string serverName = CommonConfig.GetServerName(server.Id);
                AddError(NotificationInitiatorType.Server, string.Format(GeneralEditorStrings.EmptyReplicationServer, serverName), serverName);
            }
        }
    }

    /// <summary>
    /// Finds Windows servers at version 7 or older and reports roles and group settings that those
    /// servers cannot serve.
    /// </summary>
    private void CheckLegacyWindowsServers()
    {
        List<SecServer> legacyWindowsServers = CommonConfig.Servers
                                                           .Where(server => server.PlatformInformation.OperatingSystem == PlatformInfo.PlatformOperatingSystem.Windows &&
                                                                            WindowsVersionChecker.IsWindows7OrOlder(server.PlatformInformation.OsVersion))
                                                           .ToList();

        foreach (SecServer server in legacyWindowsServers)
        {
            if (SecServerExtensions.IsVideoAnalyticsServer(server))
            {
                string serverName = CommonConfig.GetServerName(server.Id);
                AddError(NotificationInitiatorType.Server,
                         string.Format(GeneralEditorStrings.VideoAnalyticsServerOnWindows7OrOlderError, serverName),
                         serverName);
            }

            // An archive server is reported when any channel bound to it uses a remote video
            // analytics server.
            if (CommonConfig.ChannelsBindings.Values.Any(binding => ChannelBindingsExtension.IsUseRemoteVideoAnalyticsServer(binding) &&
                                                                    binding.ServerId == server.Id))
            {
                string serverName = CommonConfig.GetServerName(server.Id);
                AddError(NotificationInitiatorType.Server,
                         string.Format(GeneralEditorStrings.ArchiveServerOnWindows7OrOlderError, serverName),
                         serverName);
            }
        }

        // If any legacy server exists, every group with a per-user client connection limit gets an
        // error.
        if (legacyWindowsServers.Any())
        {
            foreach (UserGroup group in CommonConfig.UserGroups.Where(g => g.IsLimitOfClientConnectionsPerUserEnabled))
            {
                AddError(NotificationInitiatorType.UserOrGroup,
                         GeneralEditorStrings.ClientConnectionsLimitWithServerOnWindows7OrOlderError,
                         group.Name);
            }
        }
    }

    #endregion

    #region Analysts

    /// <summary>
    /// Compares analysis and archive streams for channels with analysts: an error when face or
    /// plate analysts are attached, otherwise a warning.
    /// </summary>
    private void CheckStreamTypesForAnalyzeAndArchive(SecChannel channel)
    {
        if (channel.AnalyseStreamType == channel.ArchiveStreamType)
            return;

        if (!channel.IsAttachedAnyAnalyst())
            return;

        Guid firstExcludedAnalystId = Guid.Parse("A20F7DEA-F95E-4259-854D-85A2CC3D63D2");
        Guid secondExcludedAnalystId = Guid.Parse("87206A47-7423-4060-B4EC-A9EFC518EA78");

        // Returns when every attached analyst is one of the two excluded ids, so only other
        // analysts lead to a report.
        if (!channel.AttachedAnalysts.Any(analystId => analystId != firstExcludedAnalystId && analystId != secondExcludedAnalystId))
            return;

        // Holds the three ids checked in VerifyFaceLicencesForUltraChannels, LprAnalystId and one
        // more id.
        var faceAndPlateAnalysts = new List<Guid>
        {
            new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240"),
            new Guid("F5F3730A-715B-402D-A660-EAAE2832A613"),
            new Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B"),
            new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"),
            new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31")
        };

        if (channel.AttachedAnalysts.Intersect(faceAndPlateAnalysts).Any())
        {
            AddError(NotificationInitiatorType.Camera,
                     string.Format(GeneralEditorStrings.DifferentStreamTypesAnalyzeFacesAndPlatesError, channel.Name),
                     channel.Name);
            return;
        }

        AddWarning(NotificationInitiatorType.Camera,
                   string.Format(GeneralEditorStrings.DifferentStreamTypesAnalyzeFacesAndPlates, channel.Name),
                   channel.Name);
    }

    /// <summary>
    /// Raises an error when an analyst whose plugin type has the required-settings attribute has a
    /// settings entry on the channel with null data; analysts without any entry pass.
    /// </summary>
    private void CheckPluginRequiredSettings(Guid channelId, Guid analystId)
    {
        var registry = ClientPluginRegistry.GetInstance();
        if (!registry.AnalystPlugins.ContainsKey(analystId))
            return;

        AnalystPluginInfo plugin = registry.AnalystPlugins[analystId];
        if (!plugin.PluginType.GetCustomAttributes(true).OfType<PluginHasRequiredSettingsAttribute>().Any())
            return;

        SecChannel channel = CommonConfig.ChannelsConfig.GetChannel(channelId);
        // Because the key is checked here, TryGetValue below always finds it, so only a null value
        // triggers the error.
        if (!channel.AnalystsSettings.ContainsKey(analystId))
            return;

        byte[] settings;
        if (!channel.AnalystsSettings.TryGetValue(analystId, out settings) || settings == null)
        {
            AddError(NotificationInitiatorType.Camera,
                     string.Format("{0}. {1} \"{2}\"", channel.Name, Localization.Strings.ClientLib.PluginWithoutRequiredSettings, plugin.Name),
                     channel.Name);
        }
    }

    /// <summary>
    /// Reads the deserialized LPR settings by reflection, since the settings object is typed as
    /// object: an error when settings are not assigned, otherwise a warning listing missing
    /// required settings.
    /// </summary>
    private void CheckLprSettings(Guid channelId, Guid analystId)
    {
        SecChannel channel = CommonConfig.ChannelsConfig.GetChannel(channelId);
        if (!channel.AnalystsSettings.ContainsKey(analystId))
            return;

        byte[] data;
        if (!channel.AnalystsSettings.TryGetValue(analystId, out data) || data == null)
            return;

        object settings = SettingsDeserializer.Deserialize(data);
        if (settings == null)
            return;

        Type settingsType = settings.GetType();
        PropertyInfo property = settingsType.GetProperty("SettingsAssigned");
        // Missing settings data, a failed deserialization or a settings type without this property
        // ends the check without a report.
        if (property == null)
            return;

        if (!(bool)property.GetValue(settings, null))
        {
            AddError(NotificationInitiatorType.Camera,
                     channel.Name + ". " + GeneralEditorStrings.LPRSettingsNotAssigned,
                     channel.Name);
            return;
        }

        property = settingsType.GetProperty("RequiredSettingAssigned");
        if (!(bool)property.GetValue(settings, null))
        {
            // The missing settings text is appended directly after the localized message.
            property = settingsType.GetProperty("MissedRequiredSettings");
            string missedSettings = (string)property.GetValue(settings, null);
            AddWarning(NotificationInitiatorType.Camera,
                       channel.Name + ". " + GeneralEditorStrings.LPRObligatorySettingsNotAssigned + missedSettings,
                       channel.Name);
        }
    }

    /// <summary>
    /// Misconfigured means heat map saving is on but no plan has a camera for this channel with a
    /// visible field of view; without settings data or with saving off, the result is false.
    /// </summary>
    private bool IsHeatMapAutoSaveMisconfigured(Guid channelId)
    {
        byte[] data;
        if (!CommonConfig.ChannelsConfig.GetChannel(channelId).AnalystsSettings.TryGetValue(HeatMapAnalystId, out data) || data == null)
            return false;

        var settings = (HeatMapChannelSpecificSettings)SettingsDeserializer.Deserialize(data);
        if (settings == null || !settings.IsSaveHMData)
            return false;

        List<Plan> plans = CommonConfig.Plans;
        // No plans at all means there is nowhere to save, so this counts as misconfigured.
        if (plans == null || plans.Count == 0)
            return true;

        return !plans.Any(plan => plan.cameras.Any(camera => camera.channel_id == channelId &&
                                                             camera.CameraFieldOfView != null &&
                                                             camera.CameraFieldOfView.IsVisible));
    }

    /// <summary>
    /// True when the channel's built-in camera analytics list the temperature receiving analyst as
    /// enabled.
    /// </summary>
    private static bool IsFaceTemperatureReceivingAnalystEnabled(SecChannel channel)
    {
        return CameraAnalyticsExtensions.GetCameraAnalyticsSettings(channel)
                                        .CameraBuiltInAnalystsSettings
                                        .Any(analyst => analyst.IsAnalystEnabled &&
                                                        analyst.Id == CameraAnalystsConstants.TemperatureReceivingAnalystGuid);
    }

    /// <summary>
    /// Checks the attached analysts against several group lists; each set returned for primary
    /// groups is an error and each for secondary groups a warning, with two more such checks for
    /// PTZ channels.
    /// </summary>
    private void CheckAnalystInteroperability(SecChannel channel)
    {
        List<HashSet<Guid>> incompatibleGroups = GuidSetCombiner.SelectCompatibleGroups(channel.AttachedAnalysts, GuidSetCombiner.PrimaryGroups, false);
        AddAnalystInteroperabilityMessages(channel, incompatibleGroups, GeneralEditorStrings.VideoAnalystsAreIncompatibleWithEachOther, true);

        List<HashSet<Guid>> notGuaranteedGroups = GuidSetCombiner.SelectCompatibleGroups(channel.AttachedAnalysts, GuidSetCombiner.SecondaryGroups, false);
        AddAnalystInteroperabilityMessages(channel, notGuaranteedGroups, GeneralEditorStrings.VideoAnalystsAreNotGuarantiedToWorkTogether, false);

        if (channel.IsPTZ)
        {
            List<HashSet<Guid>> ptzIncompatibleGroups = GuidSetCombiner.SelectCompatibleGroups(channel.AttachedAnalysts, GuidSetCombiner.TertiaryGroups, true);
            AddAnalystInteroperabilityMessages(channel, ptzIncompatibleGroups, GeneralEditorStrings.VideoAnalystsAreIncompatibleWithPtz, true);

            List<HashSet<Guid>> ptzNotGuaranteedGroups = GuidSetCombiner.SelectCompatibleGroups(channel.AttachedAnalysts, GuidSetCombiner.QuaternaryGroups, true);
            AddAnalystInteroperabilityMessages(channel, ptzNotGuaranteedGroups, GeneralEditorStrings.VideoAnalystsAreNotGuarantiedToWorkWithPtz, false);
        }

        // When temperature receiving is on and no quinary set is returned, one error lists the
        // single analyst of every quinary group; Single requires each of those groups to hold
        // exactly one id.
        if (IsFaceTemperatureReceivingAnalystEnabled(channel) &&
            GuidSetCombiner.SelectCompatibleGroups(channel.AttachedAnalysts, GuidSetCombiner.QuinaryGroups, false).Count == 0)
        {
            IEnumerable<Guid> requiredAnalysts = GuidSetCombiner.QuinaryGroups.Select(hashset => hashset.Single());
            var requiredAnalystSets = new List<HashSet<Guid>> { new HashSet<Guid>(requiredAnalysts) };
            AddAnalystInteroperabilityMessages(channel, requiredAnalystSets, GeneralEditorStrings.FaceTemperatureRequiredAnalyst, true);
        }
    }

    /// <summary>
    /// Raises one message per analyst set, made of the template, a space and the comma-joined
    /// analyst names.
    /// </summary>
    private void AddAnalystInteroperabilityMessages(SecChannel channel,
                                                    List<HashSet<Guid>> analystInteroperabilitySets,
                                                    string descriptionTemplate,
                                                    bool isError)
    {
        foreach (HashSet<Guid> analysts in analystInteroperabilitySets)
        {
            // The name map is rebuilt for each set, and ids are looked up by indexer, so every id
            // in a set must be in the map.
            Dictionary<Guid, string> analystNames = AnalystNameMapFactory.Create(ClientPluginRegistry.GetInstance());
            IEnumerable<string> names = analysts.Select(analystId => analystNames[analystId]);
            string joinedNames = string.Join(", ", names);
            string message = string.Format("{0} {1}", descriptionTemplate, joinedNames);

            if (isError)
                AddError(NotificationInitiatorType.Camera, message, channel.Name);
            else
                AddWarning(NotificationInitiatorType.Camera, message, channel.Name);
        }
    }

    #endregion

    #endregion
}
