/*
 * Service contract that maps an HttpStatusCode to the integration's ResultStatus.
 */
using Gardalor;
using Gardalor.MessengerBotIntegration.Responses;
using System.Net;

internal interface IResponseWorker : IService
{
    ResultStatus MapStatusCode(HttpStatusCode code);
}
