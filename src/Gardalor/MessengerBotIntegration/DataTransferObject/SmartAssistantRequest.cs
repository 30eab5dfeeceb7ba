using System;
using Newtonsoft.Json.Linq;

namespace Gardalor.MessengerBotIntegration.DataTransferObject
{
    /// <summary>
    /// A request of the smart assistant service, received from its hub: its type name (the handler's switch), its id
    /// (the reply's), its parameters (JSON, checked against the processor's parameter type) and the asking user.
    /// </summary>
    public class SmartAssistantRequest
    {
        public string Type { get; set; }

        public Guid RequestId { get; set; }

        public JToken Parameters { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public UserType UserType { get; set; }
    }
}
