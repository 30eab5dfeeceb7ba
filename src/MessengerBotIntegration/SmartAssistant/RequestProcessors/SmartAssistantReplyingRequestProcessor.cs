/*
 * A generic base for smart assistant requests that must send a reply. ProcessRequestAsync builds a
 * JSON schema from TRequestParams, checks the raw parameters against it, deserializes them and
 * calls the subclass's typed overload. It then serializes the result into a ServerResponse keyed
 * by the request id. Invalid input gets a 400 reply and an early return, while any exception gets
 * a 500 reply and is rethrown. The second class lets subclasses without parameters implement a
 * parameterless overload.
 */
using System.Net;
using System.Threading.Tasks;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    internal abstract class SmartAssistantReplyingRequestProcessor<TRequestParams, TResponse> : SmartAssistantRequestProcessor
    {
        protected abstract Task<TResponse> ProcessRequestAsync(TRequestParams request);

        private readonly ISmartAssistantClient _smartAssistantConnection;

        protected SmartAssistantReplyingRequestProcessor(ISmartAssistantClient smartAssistantConnection, SmartAssistantRequest smartAssistantRequest) : base(smartAssistantRequest)
        {
            _smartAssistantConnection = smartAssistantConnection;
        }

        public override async Task ProcessRequestAsync()
        {
            TResponse response;
            try
            {
                // The schema is generated anew on every request from the parameter type.
                var jSchemaGenerator = new JsonSchemaGenerator();

                var schema = jSchemaGenerator.Generate(typeof(TRequestParams));

                // JObject.Parse throws when the parameters are not a JSON object, which leads to
                // the 500 path rather than the 400 path.
                var requestObject = JObject.Parse(Request.Parameters.ToString());

                if (!requestObject.IsValid(schema))
                {
                    // Created only to carry the message into the error reply, and never thrown.
                    var schemaException = new JsonSchemaException($"request json is not valid: expected request type: {typeof(TRequestParams)}");

                    var errorResponse = CreateErrorResponse(Request, HttpStatusCode.BadRequest, schemaException);

                    await _smartAssistantConnection.SendServerResponseAsync(errorResponse);
                    // Returns normally after the 400 reply, since only the catch path rethrows.
                    return;
                }

                var request = requestObject.ToObject<TRequestParams>();

                response = await ProcessRequestAsync(request);
            }
            catch (System.Exception ex)
            {
                var errorResponse = CreateErrorResponse(Request, HttpStatusCode.InternalServerError, ex);
                await _smartAssistantConnection.SendServerResponseAsync(errorResponse);
                // Rethrown after the 500 reply so the caller still sees the failure. If sending
                // that reply throws, the new exception replaces the original.
                throw;
            }

            // Serialization and the final send are outside the try, so a failure here sends no
            // error reply.
            var payload = JsonConvert.SerializeObject(response);
            var serverResponse = new ServerResponse { RequestId = Request.RequestId, ResponsePayload = payload };
            await _smartAssistantConnection.SendServerResponseAsync(serverResponse);
        }

        private ServerResponse CreateErrorResponse(SmartAssistantRequest request, HttpStatusCode code, System.Exception ex)
        {
            // The error payload carries only the status code and the exception message.
            var payload = JsonConvert.SerializeObject(new PayloadWrapper { Code = code, ErrorMessage = ex.Message });

            var errorResponse = new ServerResponse { RequestId = request.RequestId, ResponsePayload = payload };
            return errorResponse;
        }
    }

    internal abstract class SmartAssistantReplyingRequestProcessor<TResponse> : SmartAssistantReplyingRequestProcessor<EmptyRequestParameters, TResponse>
    {
        protected abstract Task<TResponse> ProcessRequestAsync();

        protected SmartAssistantReplyingRequestProcessor(ISmartAssistantClient smartAssistantConnection, SmartAssistantRequest smartAssistantRequest) : base(smartAssistantConnection, smartAssistantRequest)
        {
        }

        /// <summary>
        /// EmptyRequestParameters is still checked against its generated schema before this is
        /// reached.
        /// </summary>
        protected override Task<TResponse> ProcessRequestAsync(EmptyRequestParameters request)
        {
            return ProcessRequestAsync();
        }
    }
}
