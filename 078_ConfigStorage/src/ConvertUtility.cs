/*
 * Converts scenario actions between the internal ScenarioAction model and the REST form, which is
 * an action type tag plus a JSON body whose conditions use field names and enum names instead of
 * field order numbers and integers. The outbound path runs from FindRestScenarioAction through
 * FindRestActionParams and ConvertToRestScenarioConditions, then serializes the result. The
 * inbound path runs from CreateScenarioAction through ConvertFromRestScenarioAction and
 * ConvertRestToScenarioConditions, checking each condition against the event's field descriptions
 * in the global configuration. Conversions share a fixed event-id table and three injected
 * helpers; the configuration is fetched again on every condition conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Scenario;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.Channels.Scenarios;
using Newtonsoft.Json;

/// <summary>
/// Helper-класс конвертации данных
/// </summary>
internal class ConvertUtility
{
    private readonly EnumNameConverter _enumTypeBasedConverter;
    private readonly ScenarioConditionComparisonProvider _comparisonProvider;
    private readonly ArchiveValueTypeChecker _objectArchiveDbTypeValidator;

    /// <summary>
    /// Two-way table between event ids and REST event types; its ten values are distinct, so a
    /// reverse lookup by type has at most one match. Guid parsing ignores letter case, so the
    /// mixed-case literals are valid.
    /// </summary>
    private readonly Dictionary<Guid, RestScenarioEventType> _eventIdToType =
        new Dictionary<Guid, RestScenarioEventType>
        {
            {new Guid("00000000-0000-0000-0000-000000000033"), RestScenarioEventType.MotionFact},
            {new Guid("eb0bb455-b85f-4ac4-851f-f30a11797579"), RestScenarioEventType.MotionBegin},
            {new Guid("e4b1f78d-35d6-4092-9fd8-72e66de82e01"), RestScenarioEventType.MotionEnd},
            {new Guid("e37ac864-824f-4848-bc25-7dc87fb145c7"), RestScenarioEventType.CameraLostConnection},
            {new Guid("8ee14b08-fc12-4b0f-a11b-3c859d4f4848"), RestScenarioEventType.CameraEstablishConnection},
            {new Guid("ec94ad4b-6df0-4cd7-b2f7-9b4eff7e6413"), RestScenarioEventType.CameraNoConnection},
            {new Guid("b19168ea-f3bb-473d-96b8-e82d278b3e7e"), RestScenarioEventType.CameraInput},
            {new Guid("8B5110F3-57D9-48F5-B3A2-EC698C9CFF8D"), RestScenarioEventType.UserAlarm},
            {new Guid("427F1CC3-2C2F-4F50-8865-56AE99C3610D"), RestScenarioEventType.FaceDetected},
            {new Guid("D6F631E7-5F67-420A-9103-99E7AC54E723"), RestScenarioEventType.LargeNumberOfPeopleInQueue}
        };

    public ConvertUtility(EnumNameConverter enumTypeBasedConverter, ScenarioConditionComparisonProvider comparisonProvider, ArchiveValueTypeChecker objectArchiveDbTypeValidator)
    {
        _enumTypeBasedConverter = enumTypeBasedConverter;
        _comparisonProvider = comparisonProvider;
        _objectArchiveDbTypeValidator = objectArchiveDbTypeValidator;
    }

    /// <summary>
    /// Returns null for any id missing from the table rather than throwing.
    /// </summary>
    public RestScenarioEventType? GetEventType(Guid eventId)
    {
        if (_eventIdToType.TryGetValue(eventId, out var restEventType))
            return restEventType;

        return null;
    }

    /// <summary>
    /// The ContainsValue check guards First, which would otherwise throw for an unmapped type; both
    /// are linear scans of the small table.
    /// </summary>
    public Guid? GetEventIdByRestEventType(RestScenarioEventType type)
    {
        if (!_eventIdToType.ContainsValue(type))
            return null;

        return _eventIdToType.First(x => x.Value == type).Key;
    }

    /// <summary>
    /// Returns null when the action's runtime type is not one of the handled kinds. The whole
    /// params object is serialized, so the JSON body carries the conditions and the repeat interval
    /// alongside the action-specific fields.
    /// </summary>
    public RestScenarioAction FindRestScenarioAction(ScenarioAction scenarioAction, Guid eventId)
    {
        var restActionParams = FindRestActionParams(scenarioAction, eventId);

        if (restActionParams == null)
            return null;

        var json = JsonConvert.SerializeObject(restActionParams);

        return new RestScenarioAction
        {
            ActionType = restActionParams.GetScenarioActionType(),
            ActionBodyJson = json
        };
    }

    /// <summary>
    /// Returns null when the REST event type has no id in the table, before any action conversion
    /// is attempted.
    /// </summary>
    public RestScenarioAction FindRestScenarioAction(ScenarioAction scenarioAction, RestScenarioEventType scenarioEventType)
    {
        var eventId = GetEventIdByRestEventType(scenarioEventType);

        if (eventId == null)
            return null;

        return FindRestScenarioAction(scenarioAction, eventId.Value);
    }

    /// <summary>
    /// The given channel becomes both the owner and the only entry in the channel list. An unknown
    /// action type throws ArgumentOutOfRangeException, and an invalid condition throws
    /// RestParsingException, so no partial action is built.
    /// </summary>
    public ScenarioAction CreateScenarioAction(Guid channelId, RestScenarioAction restScenarioAction, Guid eventId)
    {
        var restActionParams = ConvertFromRestScenarioAction(restScenarioAction);

        // Conditions stay null when the JSON body had none.
        var conditions = ConvertRestToScenarioConditions(eventId, restActionParams.Conditions);

        return new ScenarioAction
        {
            OwnerChannelId = channelId,
            ChannelIdList = new List<Guid> {channelId},
            Action = restActionParams.ToAction(),
            RepeatIntervalMs = restActionParams.RepeatIntervalMs,
            Conditions = conditions
        };
    }

    /// <summary>
    /// Checks each condition in a fixed order: field name, then comparison operator, then enum
    /// name, then value type. The first failure throws RestParsingException, so a list is returned
    /// only when every condition is valid.
    /// </summary>
    private List<ScenarioCondition> ConvertRestToScenarioConditions(Guid eventId,
        List<RestScenarioCondition> restScenarioConditions)
    {
        if (restScenarioConditions == null)
            return null;

        var scenarioConditions = new List<ScenarioCondition>();

        var config = AnalystRegistry.GetGlobalConfiguration();
        var desc = config.EventDescriptions[eventId];

        foreach (var restConditions in restScenarioConditions)
        {
            // Only the incoming name is lowercased, so a match requires the configured field name
            // to be lowercase. For example, "Speed" becomes "speed". On no match, FirstOrDefault
            // yields a default pair whose Value is null, which the next check relies on.
            var condition = desc.FieldsDescription
                .FirstOrDefault(x => x.Value.Name == restConditions.ConditionFieldName.ToLower());

            if (condition.Value == null)
                throw new RestParsingException(
                    @"unknown condition field name. " +
                    $@"Field ""{restConditions.ConditionFieldName}"" does not exist");

            // The key of the matched entry is stored as the condition's field order number, which
            // ConvertToRestScenarioConditions later uses as an index.
            var fieldOrderNum = condition.Key;

            var eventFieldDescription = condition.Value;

            var comparison = restConditions.Comparison;

            if (!_comparisonProvider.IsComparisonAvailable(comparison, eventFieldDescription))
                throw new RestParsingException(
                    @"invalid condition comparison operator. " +
                    $@"Field ""{restConditions.ConditionFieldName}"" cannot use operator ""{comparison.ToString()}"" for comparison");

            var valueObject = restConditions.Value;

            // For enum fields the client sends a name, which is replaced by its integer value
            // before the type check. The check therefore sees an integer, not the original string.
            if (eventFieldDescription.EnumDescription != null)
            {
                var valueStr = restConditions.Value.ToString();

                var typeEnum = eventFieldDescription.EnumDescription;

                if (!_enumTypeBasedConverter.TryGetEnumValueByName(valueStr, typeEnum, out var intEnumValue))
                    throw new RestParsingException(
                        @"invalid condition value. " +
                        $@"Value ""{restConditions.Value}"" is out of range for ""{restConditions.ConditionFieldName}"" field");

                valueObject = intEnumValue;
            }

            var dataType = eventFieldDescription.Type;

            // Non-enum values reach this check unchanged, exactly as they were deserialized from
            // the JSON body.
            if (!_objectArchiveDbTypeValidator.IsValueOfType(valueObject, dataType))
                throw new RestParsingException(
                    @"invalid condition value type. " +
                    $@"Value ""{restConditions.Value}"" has invalid type for ""{restConditions.ConditionFieldName}"" field");

            var scenarioCondition = new ScenarioCondition
            {
                FieldOrderNum = fieldOrderNum,
                Comparison = restConditions.Comparison,
                Value = valueObject,
            };

            scenarioConditions.Add(scenarioCondition);
        }

        return scenarioConditions;
    }

    /// <summary>
    /// Reverse of ConvertRestToScenarioConditions, but lenient: a stored enum integer that has no
    /// name is skipped rather than reported, so the result can be shorter than the input.
    /// </summary>
    private List<RestScenarioCondition> ConvertToRestScenarioConditions(Guid eventId,
        List<ScenarioCondition> scenarioConditions)
    {
        // This test comes before the null test, so an empty id yields an empty list even when the
        // conditions are null.
        if (eventId == Guid.Empty)
            return new List<RestScenarioCondition>();

        if (scenarioConditions == null)
            return null;

        var restScenarioConditions = new List<RestScenarioCondition>();

        var config = AnalystRegistry.GetGlobalConfiguration();
        var desc = config.EventDescriptions[eventId];

        foreach (var scenarioCondition in scenarioConditions)
        {
            // Indexes field descriptions directly by the stored order number, without looking the
            // field up by name.
            var eventFieldDescription = desc.FieldsDescription[scenarioCondition.FieldOrderNum];

            var name = eventFieldDescription.Name;

            var value = scenarioCondition.Value;

            var enumDescription = eventFieldDescription.EnumDescription;

            if (enumDescription != null)
            {
                // Convert.ToInt32 accepts any boxed numeric type, such as a long produced by JSON
                // deserialization, as long as it fits in an int.
                var copiedValue = Convert.ToInt32(scenarioCondition.Value);

                if (!_enumTypeBasedConverter.TryGetEnumNameByValue(copiedValue, enumDescription, out var convertedEnumValue))
                    continue;

                value = convertedEnumValue;
            }

            var restScenarioCondition = new RestScenarioCondition
            {
                ConditionFieldName = name,
                Comparison = scenarioCondition.Comparison,
                Value = value
            };

            restScenarioConditions.Add(restScenarioCondition);
        }

        return restScenarioConditions;
    }

    /// <summary>
    /// Conditions are converted once up front and attached to whichever params object the switch
    /// builds. Any action type the switch does not list falls through to null.
    /// </summary>
    private RestActionParams FindRestActionParams(ScenarioAction scenarioAction, Guid eventId)
    {
        var conditions = ConvertToRestScenarioConditions(eventId, scenarioAction.Conditions);

        switch (scenarioAction.Action)
        {
            case EnableRecAction enableRecAction:
                // The action's TimeInterval is exposed as RecordingDurationMs.
                return new RestArchiveRecordingOnActionParams
                {
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    RecordingDurationMs = enableRecAction.TimeInterval,
                    Conditions = conditions
                };

            case DisableRecAction _:
                return new RestArchiveRecordingOffActionParams
                {
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    Conditions = conditions
                };

            case SendEmailAction sendEmailAction:
                // Sender, recipient, body, attachment flag and server index are copied one to one
                // into their REST names.
                return new RestSendingEmailActionParams
                {
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    EmailFrom = sendEmailAction.AdressFrom,
                    EmailTo = sendEmailAction.AdressTo,
                    EmailBody = sendEmailAction.MailMessage,
                    FrameAttachmentEnabled = sendEmailAction.AttachFrame,
                    EmailServerIndex = sendEmailAction.ServerIndex,
                    Conditions = conditions
                };

            case SetCameraOutputAction cameraOutputAction:
                // PortID becomes OutputNumber, and the port value becomes OutputValue.
                return new RestExecutingCameraOutputActionParams
                {
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    OutputNumber = cameraOutputAction.PortID,
                    OutputValue = cameraOutputAction.Value,
                    Conditions = conditions
                };

            case GenerateAlarmAction _:
                return new RestAlarmGenerationActionParams
                {
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    Conditions = conditions
                };

            // Push recipients are reduced to their user names, so the REST side carries names
            // only.
            case MobilePushServiceAction mobilePushServiceAction:
                var usersList = mobilePushServiceAction.UsersList
                    .Select(user => user.UserForPush.Name).ToList();
                return new RestMobilePushMessageActionParams
                {
                    TextToSend = mobilePushServiceAction.TextToSend,
                    UsersList = usersList,
                    RepeatIntervalMs = scenarioAction.RepeatIntervalMs,
                    Conditions = conditions
                };
        }

        return null;
    }

    /// <summary>
    /// Chooses the concrete params class from the type tag and deserializes the body into it. Any
    /// tag not listed throws ArgumentOutOfRangeException after the switch.
    /// </summary>
    private RestActionParams ConvertFromRestScenarioAction(RestScenarioAction restScenarioAction)
    {
        switch (restScenarioAction.ActionType)
        {
            case RestScenarioActionType.ArchiveRecordingOn:
                return JsonConvert
                    .DeserializeObject<RestArchiveRecordingOnActionParams>(restScenarioAction.ActionBodyJson);

            case RestScenarioActionType.ArchiveRecordingOff:
                return JsonConvert
                    .DeserializeObject<RestArchiveRecordingOffActionParams>(restScenarioAction.ActionBodyJson);

            case RestScenarioActionType.SendingEmail:
                return JsonConvert
                    .DeserializeObject<RestSendingEmailActionParams>(restScenarioAction.ActionBodyJson);

            case RestScenarioActionType.ExecutingCameraOutput:
                return JsonConvert
                    .DeserializeObject<RestExecutingCameraOutputActionParams>(restScenarioAction.ActionBodyJson);

            case RestScenarioActionType.AlarmGeneration:
                return JsonConvert
                    .DeserializeObject<RestAlarmGenerationActionParams>(restScenarioAction.ActionBodyJson);

            case RestScenarioActionType.MobilePushMessage:
                return JsonConvert
                    .DeserializeObject<RestMobilePushMessageActionParams>(restScenarioAction.ActionBodyJson);
        }

        // Reached only for action types the switch does not handle; every listed case returns
        // directly.
        throw new ArgumentOutOfRangeException(nameof(restScenarioAction));
    }
}
