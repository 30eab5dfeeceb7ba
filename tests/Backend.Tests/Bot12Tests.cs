using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The messenger bot's smart assistant (090): SmartAssistantService picks the processor of a request by its type and
    // the processor answers the assistant.
    public class Bot12Tests
    {
        private sealed class Assistant : ISmartAssistantClient
        {
            public readonly List<ServerResponse> Responses = new List<ServerResponse>();
            public Task StartAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendCommandAsync<T>(SmartAssistantMethod method, T data) { return Task.FromResult(0); }
            public Task SendServerResponseAsync(ServerResponse serverResponse) { lock (Responses) Responses.Add(serverResponse); return Task.FromResult(0); }
        }

        private sealed class FullConfig : IMultiServerConfigProvider
        {
            public event Action ConfigChanged { add { } remove { } }
            public CommonConfig GetFullConfig() { return new CommonConfig(); }
            public Guid GetDeviceId() { return Guid.Empty; }
            public void Refresh() { }
        }

        // "showwhen/faceseen" (any case): the person search over a system without face channels answers OK with no
        // sightings, without asking any server.
        [Fact]
        public void ShowWhenPersonSeenIsRoutedAndAnsweredWithNoSightings()
        {
            var service = new SmartAssistantService(new FullConfig(), null, null, null, null, null, null, null, null, null, null);
            var assistant = new Assistant();
            var request = new SmartAssistantRequest
            {
                Type = "ShowWhen/FaceSeen", RequestId = Guid.NewGuid(), Login = "root", Password = MD5Helper.MD5Hash("pass"),
                Parameters = JToken.Parse("{\"PersonId\":\"" + Guid.NewGuid() + "\",\"StartTimeUtc\":\"2026-01-01T00:00:00Z\",\"FinishTimeUtc\":\"2026-01-02T00:00:00Z\",\"MaxEntryCount\":5,\"SearchLastAppearance\":false}")
            };

            var processor = service.HandleSmartAssistantRequest(request, assistant);
            Assert.True(processor.ProcessRequestAsync().Wait(30000));

            var response = Assert.Single(assistant.Responses);
            Assert.Equal(request.RequestId, response.RequestId);
            var answer = JsonConvert.DeserializeObject<PayloadWrapper<List<PersonSearchResult>>>(response.ResponsePayload);
            Assert.Equal(HttpStatusCode.OK, answer.Code);
            Assert.Empty(answer.Payload);
            Assert.Throws<ArgumentOutOfRangeException>(() => service.HandleSmartAssistantRequest(new SmartAssistantRequest { Type = "nosuchrequest" }, assistant));
        }
    }
}
