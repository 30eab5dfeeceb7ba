/*
 * Maps a channel's event handlers, each an event id with a list of ScenarioAction, to REST
 * scenarios and back. All translation between event ids and REST event types, and between actions
 * and REST actions, goes through ConvertUtility. Events and actions that have no REST form are
 * left out of the output and left in place on input. ModifySecChannel updates or creates a handler
 * for each scenario and then drops supported handlers that no scenario names. UpdateScenarios
 * matches REST actions by position against the supported actions, replacing or inserting, and then
 * trims any surplus from the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.Scenario;
using ConfigStorage.Rest.Configure.Objects.Channels.Scenarios;

internal class ScenarioConfigMapper
{
    /// <summary>
    /// Built in the constructor from the three injected dependencies.
    /// </summary>
    private readonly ConvertUtility _eventCompatibility;

    public ScenarioConfigMapper(
        EnumNameConverter enumTypeBasedConverter,
        ScenarioConditionComparisonProvider comparisonProvider,
        ArchiveValueTypeChecker objectArchiveDbTypeValidator)
    {
        _eventCompatibility = new ConvertUtility(enumTypeBasedConverter, comparisonProvider, objectArchiveDbTypeValidator);
    }

    public List<RestScenario> ToRestScenarios(SecChannel secChannel)
    {
        var restScenarios = new List<RestScenario>();

        foreach (var pair in secChannel.EventHandlers)
        {
            var restScenarioEventType = _eventCompatibility.GetEventType(pair.Key);
            // Event ids with no REST event type are left out of the result.
            if (restScenarioEventType == null) continue;
            var scenario = CreateRestScenario(restScenarioEventType.Value, pair.Value);
            restScenarios.Add(scenario);
        }

        return restScenarios;
    }

    public void ModifySecChannel(SecChannel secChannel, List<RestScenario> restScenarios)
    {
        foreach (var restScenario in restScenarios)
        {
            ModifySecChannelByRestScenario(secChannel, restScenario);
        }

        // Only handlers whose key maps to a REST type can be removed. Handlers with unsupported
        // keys are kept. The matches are collected into a list first, so EventHandlers is not
        // changed while it is being enumerated.
        var eventHandlersToRemove = secChannel.EventHandlers
            .Where(pair => _eventCompatibility.GetEventType(pair.Key) != null)
            .Where(pair => restScenarios.All(a => a.EventType != _eventCompatibility.GetEventType(pair.Key)))
            .ToList();

        foreach (var pair in eventHandlersToRemove)
            secChannel.EventHandlers.Remove(pair.Key);
    }

    private void ModifySecChannelByRestScenario(SecChannel secChannel, RestScenario restScenario)
    {
        var eventId = _eventCompatibility.GetEventIdByRestEventType(restScenario.EventType);
        if (eventId == null) return;

        // Adds an empty handler for a new event so the First lookup below always finds one.
        if (secChannel.EventHandlers.Where(pair => pair.Key == eventId).ToList().Any() == false)
            secChannel.EventHandlers.Add(eventId.Value, new List<ScenarioAction>());

        var scenarioActions = secChannel.EventHandlers.First(pair => pair.Key == eventId).Value;
        // Null Actions count as empty, so every supported action of that event is later removed.
        var restScenarioActions = restScenario.Actions ?? new List<RestScenarioAction>();

        UpdateScenarios(secChannel.Id, scenarioActions, restScenarioActions, eventId.Value);
    }

    private RestScenario CreateRestScenario(RestScenarioEventType scenarioEventType, List<ScenarioAction> scenaryActions)
    {
        var restActions = scenaryActions
            .Select(actions => _eventCompatibility.FindRestScenarioAction(actions, scenarioEventType))
            .Where(restScenarioAction => restScenarioAction != null)
            .ToList();

        return new RestScenario { EventType = scenarioEventType, Actions = restActions };
    }

    private void UpdateScenarios(
        Guid channelId,
        List<ScenarioAction> scenarioActions,
        IReadOnlyList<RestScenarioAction> restScenarioActions,
        Guid eventId)
    {
        // The REST action at position i pairs with the i-th supported action. Unsupported actions
        // keep their places and are not counted.
        for (var i = 0; i < restScenarioActions.Count; i++)
        {
            // This is recomputed on each pass because insertions shift which supported action sits
            // at each position.
            var actionsSupported = scenarioActions.Where(action => _eventCompatibility.FindRestScenarioAction(action, eventId) != null)
                .ToList();
            var restScenarioAction = restScenarioActions[i];
            var scenarioAction = _eventCompatibility.CreateScenarioAction(channelId, restScenarioAction, eventId);

            // Null when position i is past the supported actions, so the caller inserts instead of
            // replacing.
            var modifiedActionType = FindSupportedActionType(actionsSupported, i, eventId);
            // A type mismatch inserts rather than replaces. For supported [A:X, B:Y] and REST [Y],
            // the Y action goes to the front, giving [Y', A, B], and RemoveOutdatedScenarios then
            // trims this to [Y'].
            if (modifiedActionType != restScenarioAction.ActionType)
            {
                if(scenarioAction.Conditions == null) {
                    scenarioAction.Conditions = new List<ScenarioCondition>();
                }
                if (i == 0)
                {
                    scenarioActions.Insert(0, scenarioAction);
                }
                else
                {
                    // Goes directly after the action handled in the previous pass.
                    var prevAction = actionsSupported[i - 1];
                    var index = scenarioActions.FindIndex(action => action == prevAction);

                    scenarioActions.Insert(index + 1, scenarioAction);
                }
            }
            else
            {
                var curAction = actionsSupported[i];
                // A replacement keeps the existing conditions when the REST action supplies none.
                if (scenarioAction.Conditions == null)
                {
                    scenarioAction.Conditions = curAction.Conditions;
                }
                var index = scenarioActions.FindIndex(action => action == curAction);

                // The action is replaced at the same index, so its order relative to unsupported
                // actions is kept.
                scenarioActions.RemoveAt(index);
                scenarioActions.Insert(index, scenarioAction);
            }
        }

        RemoveOutdatedScenarios(scenarioActions, restScenarioActions, eventId);
    }

    private RestScenarioActionType? FindSupportedActionType(List<ScenarioAction> actionsSupported, int actionsSupportedIndex, Guid eventId)
    {
        if (actionsSupportedIndex >= actionsSupported.Count) return null;

        var restScenarioAction = _eventCompatibility.FindRestScenarioAction(actionsSupported[actionsSupportedIndex], eventId);
        return restScenarioAction?.ActionType;
    }

    private void RemoveOutdatedScenarios(List<ScenarioAction> scenarioActions, IReadOnlyList<RestScenarioAction> restScenarioActions, Guid eventId)
    {
        var actionsSupported =
            scenarioActions.Where(action => _eventCompatibility.FindRestScenarioAction(action, eventId) != null)
                .ToList();

        // Drops the last supported action repeatedly until the supported count equals the REST
        // count. Unsupported actions are never touched.
        while (restScenarioActions.Count < actionsSupported.Count)
        {
            scenarioActions.Remove(actionsSupported.Last());
            actionsSupported = scenarioActions.Where(action => _eventCompatibility.FindRestScenarioAction(action, eventId) != null)
                .ToList();
        }
    }
}
