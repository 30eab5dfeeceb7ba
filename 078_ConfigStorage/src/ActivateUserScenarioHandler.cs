/*
 * Handles an authenticated "activateuserscenario" request. It reads the channel and scenario GUIDs
 * from the query string, finds the matching user scenario in that channel's configuration, and
 * hands a channel core event carrying the scenario and the requesting user to the
 * CoreEventsDistributor. A channel missing from the local configuration is forwarded instead of
 * handled. Every other failure is thrown inside Execute, caught at its end and only logged, not
 * propagated.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.EventInitiators;
using Gardalor.RealTimeFrameProviding.SaveableEvents.UserActions;
using Gardalor.Scenario;
using Gardalor.Serialization;
using System;
using System.Linq;

[RawRequestProcessorRegInfo(RequestName = "activateuserscenario", RequestProcessorType = typeof(ActivateUserScenarioHandler), NeedAuth = true)]
class ActivateUserScenarioHandler : ChannelRequestProcessorBase
{
    private readonly CoreEventsDistributor _coreEventsDistributor;
    private readonly IChannelsConfigReader _channelsConfigReader;

    public ActivateUserScenarioHandler(IPlatformServicesProvider platformServicesProvider, RequestValidator requestValidator, IAuthorizator authorizator, ICommonConfigReader serverProvidingService, IChannelsConfigReader channelsConfigReader, CoreEventsDistributor coreEventsDistributor)
        : base(platformServicesProvider, requestValidator, authorizator, serverProvidingService, channelsConfigReader)
    {
        _channelsConfigReader = channelsConfigReader;
        _coreEventsDistributor = coreEventsDistributor;
    }

    protected override void PrepareResponse()
    {
        // если не будет этого заголовка, то в браузере не будет видно ответ сервера
        Response.AppendHeader("Access-Control-Allow-Origin", "*");

        base.PrepareResponse();
    }

    public override void Execute()
    {
        try
        {
            // The channel id is parsed first because the channel config lookup needs it; a missing
            // or non-GUID value ends in the catch below.
            if (!ParseChannelIdFromQueryParameters(out var channelId))
            {
                throw new Exception("Fail on parse query parameter channelid");
            }

            var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);

            if (channelConfig == null)
            {
                // A channel this server does not know is passed on to the server that has it, and no
                // event is raised here.
                ForwardToServerIfNeeded();
                return;
            }

            // The scenario list is checked before the scenario id is parsed, so a channel with no
            // user scenarios fails even when a valid scenarioid is supplied.
            var scenarios = channelConfig.ChDef.UserScenarios;

            if (scenarios == null || !scenarios.Any())
            {
                throw new Exception($"UserScenarios of channel not found: {channelId}");
            }

            if (!ParseScenarioIdFromQueryParameters(out var scenarioId))
            {
                throw new Exception("Fail on parse query parameter scenarioid");
            }

            // Matching is by Id only; if two scenarios share an Id, the first one in the
            // configured order is used.
            var scenario = scenarios.FirstOrDefault(userScenario => userScenario.Id == scenarioId);

            if (scenario == null)
            {
                throw new Exception($"UserScenario not found: {scenarioId}");
            }

            // When the request has no remote endpoint, fromAddress stays null and is passed on as
            // null to both initiators.
            var fromAddress = _request.RemoteEndPoint?.Address.ToString();
            var userId = User.Id;
            var scenarioName = scenario.Name;

            // The event source records channel, user, scenario name and address, while the payload
            // carries the full scenario object and a separate user initiator.
            EventInitiator sourceEventInitiator = new UserScenarioEventInitiator(channelId, userId, scenarioName, fromAddress);
            UserInitiator userInitiator = new UserInitiator(userId, fromAddress, string.Empty, 0);
            var payload = new UserScenariosEvent { UserScenario = scenario, UserInitiator = userInitiator };

            var coreEvent = CoreEvent.CreateChannelEvent(channelId, payload, sourceEventInitiator);
            // Distributing the event is the only effect of a successful request; nothing is
            // written to the response here.
            _coreEventsDistributor.DistributeCoreEvent(coreEvent);
        }
        catch (Exception ex)
        {
            // Parse failures, missing scenarios and distribution errors all end here, so the
            // request completes without the exception reaching the base class.
            LoggerInstance.LogException(ex, "Ошибка при обработке запроса RunUserScenario.");
        }
    }

    private bool ParseChannelIdFromQueryParameters(out Guid channelId)
    {
        // Guid.TryParse returns false and sets channelId to Guid.Empty when the value is not a
        // GUID, which Execute turns into an exception.
        return Guid.TryParse(QueryParameters["channelid"], out channelId);
    }

    private bool ParseScenarioIdFromQueryParameters(out Guid scenarioId)
    {
        return Guid.TryParse(QueryParameters["scenarioid"], out scenarioId);
    }
}
