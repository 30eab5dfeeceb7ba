/*
 * Translates HTTP status codes into ResultStatus values for responses. MapStatusCode maps ten
 * specific codes one to one, with 404 reported as not found on the messaging server.
 */
using System.Net;
using Gardalor.MessengerBotIntegration.Responses;

internal class StatusCodeMapper : Gardalor.IService, IResponseWorker {
    public ResultStatus MapStatusCode(HttpStatusCode c) {
        switch (c) {
        case HttpStatusCode.OK:
            return ResultStatus.Success;
        case HttpStatusCode.BadGateway:
            return ResultStatus.BadGateway;
        case HttpStatusCode.Conflict:
            return ResultStatus.Conflict;
        case HttpStatusCode.NotFound:
            return ResultStatus.NotFoundOnMessagingServer;
        case HttpStatusCode.InternalServerError:
            return ResultStatus.InternalServerError;
        case HttpStatusCode.NotModified:
            return ResultStatus.NotModified;
        case HttpStatusCode.BadRequest:
            return ResultStatus.BadRequest;
        case HttpStatusCode.PreconditionFailed:
            return ResultStatus.PreconditionFailed;
        case HttpStatusCode.Forbidden:
            return ResultStatus.Forbidden;
        case HttpStatusCode.Unauthorized:
            return ResultStatus.Unauthorized;
        // Every unlisted code lands here, including other success codes: 201 Created or 204 No
        // Content both give UndefinedStatus.
        default:
            return ResultStatus.UndefinedStatus;
        }
    }
}
