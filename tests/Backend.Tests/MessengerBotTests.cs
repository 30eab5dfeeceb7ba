using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.RequestProcessors;
using MessengerBotIntegration.SmartAssistant.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.FaceModule;
using Xunit;

namespace Backend.Tests
{
    // The messenger bot's smart assistant (090): its request processors answer the assistant's requests through a video
    // server's face module REST API (its stand-in on 127.0.0.1).
    public class MessengerBotTests
    {
        private sealed class Assistant : ISmartAssistantClient
        {
            public readonly List<ServerResponse> Responses = new List<ServerResponse>();
            public Task StartAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendCommandAsync<T>(SmartAssistantMethod method, T data) { return Task.FromResult(0); }
            public Task SendServerResponseAsync(ServerResponse serverResponse) { Responses.Add(serverResponse); return Task.FromResult(0); }
        }

        private sealed class FaceClients : IFaceClientProvider
        {
            public IFacesClient Client;
            public IFacesClient GetFaceClient() { return Client; }
        }

        private static SmartAssistantRequest Request(string type, string password, string parameters)
        {
            return new SmartAssistantRequest { Type = type, RequestId = Guid.NewGuid(), Login = "root", Password = MD5Helper.MD5Hash(password), Parameters = JToken.Parse(parameters) };
        }

        [Fact]
        public void PersonsRequestsAreAnsweredFromTheFaceModule()
        {
            using (var faceModule = new FaceModuleServer("root", "pass", "light"))
            using (var http = new HttpClient())
            {
                var url = "http://127.0.0.1:" + faceModule.Port + "/";
                var id = Guid.NewGuid();
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash("pass"))));
                http.PostAsync(url + "api/faces?module=light", new StringContent(new JObject { ["id"] = id, ["first_name"] = "Ann" }.ToString())).Wait();
                var assistant = new Assistant();
                var faces = new FaceClients { Client = new SmartAssistantFaceApiClient(new ServerUrls(url)) };

                var request = Request("getfaces", "pass", "{\"Portion\":10,\"Module\":\"light\"}");
                new GetPersonsRequestProcessor(faces, request, assistant).ProcessRequestAsync().Wait();
                var answer = JsonConvert.DeserializeObject<PayloadWrapper<MessengerBotIntegration.SmartAssistant.Types.RestTypes.FacesPortion>>(assistant.Responses[0].ResponsePayload);
                Assert.Equal(request.RequestId, assistant.Responses[0].RequestId);
                Assert.Equal(HttpStatusCode.OK, answer.Code);
                Assert.Equal(id, Assert.Single(answer.Payload.Faces).Id);

                // A user the module does not know is answered with its code; parameters of another shape with 400.
                new GetPersonsRequestProcessor(faces, Request("getfaces", "wrong", "{\"Portion\":10,\"Module\":\"light\"}"), assistant).ProcessRequestAsync().Wait();
                Assert.Equal(HttpStatusCode.Unauthorized, JsonConvert.DeserializeObject<PayloadWrapper>(assistant.Responses[1].ResponsePayload).Code);
                new GetPersonsRequestProcessor(faces, Request("getfaces", "pass", "{\"Portion\":\"ten\"}"), assistant).ProcessRequestAsync().Wait();
                Assert.Equal(HttpStatusCode.BadRequest, JsonConvert.DeserializeObject<PayloadWrapper>(assistant.Responses[2].ResponsePayload).Code);
            }
        }
    }
}
