/*
 * Starts a user scenario on a channel by turning the request into a channel core event. The
 * channel, its scenario list and the scenario with the requested id are looked up in turn. Each
 * miss is logged and answered with an Error status instead of an exception. On success, a
 * UserScenariosEvent that carries the scenario and the requesting user is wrapped in a channel
 * CoreEvent and passed to the events distributor.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.EventInitiators;
using Gardalor.RealTimeFrameProviding.SaveableEvents.UserActions;
using System.Linq;

namespace ConfigStorage.RequestProcessors.Storage
{
    /// <summary>
    /// Unlike the storage processors beside it, this one is registered with NeedAuth set to true
    /// and does no rights check of its own.
    /// </summary>
    [RequestProcessorRegInfo(NeedSameVersion = false, NeedAuth = true, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    public class RunUserScenarioRequestProcessor : SingleObjectRequestProcessor<RunUserScenarioRequest, UserScenarioStatusResponse>
    {
        private readonly CoreEventsDistributor _coreEventsDistributor;

        private readonly IChannelsConfigReader _channelsConfigReader;

        public RunUserScenarioRequestProcessor(IChannelsConfigReader channelsConfigReader, CoreEventsDistributor coreEventsDistributor)
        {
            _channelsConfigReader = channelsConfigReader;
            _coreEventsDistributor = coreEventsDistributor;
        }

        protected override UserScenarioStatusResponse ProcessAndGetResult(RunUserScenarioRequest request)
        {
            var channelId = request.ChannelId;
			var scenarioId = request.ScenarioId;

            var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
            if (channelConfig == null)
            {
                var message = $"Channel not found: {channelId}";

                ErrorReporter.LogError(message);

                return new UserScenarioStatusResponse(UserScenarioStatus.Error);
            }

            var sceenariosOfChannel = channelConfig.ChDef.UserScenarios;

            if (sceenariosOfChannel == null || !sceenariosOfChannel.Any())
            {
                var message = $"UserScenarios of channel not found: {channelId}";

                ErrorReporter.LogError(message);

                return new UserScenarioStatusResponse(UserScenarioStatus.Error);
            }

            // When several scenarios share the id, the first one in the list is used.
            var scenario = sceenariosOfChannel.FirstOrDefault(s => s.Id == scenarioId);

            if (scenario == null)
            {
                var message = $"UserScenario not found: {scenarioId}";

                ErrorReporter.LogError(message);

                return new UserScenarioStatusResponse(UserScenarioStatus.Error);
            }

	        var userId = User.Id;
	        var scenarioName = scenario.Name;
	        var userData = ClientData.ClientName;

			var eventInitiator = new UserScenarioEventInitiator(channelId, userId, scenarioName, userData);

            // No client OS is taken from the request, so the initiator is given ClientOS.Unknown
            // cast to int, with an empty string as its third argument.
            var userInitiator = new UserInitiator(userId, userData, string.Empty, (int)ClientOS.Unknown);

            var userScenarioEvent = new UserScenariosEvent
	        {
		        UserScenario = scenario,
		        UserInitiator = userInitiator
	        };


			var coreEvent = CoreEvent.CreateChannelEvent(channelId, userScenarioEvent, eventInitiator, EventCategories.None);

			_coreEventsDistributor.DistributeCoreEvent(coreEvent);

			// This is returned as soon as the event is distributed, and nothing here waits for or
			// checks the scenario's outcome.
			return new UserScenarioStatusResponse(UserScenarioStatus.SceenarioStarting);
        }
    }
}
