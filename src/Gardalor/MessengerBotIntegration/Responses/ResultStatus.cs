namespace Gardalor.MessengerBotIntegration.Responses
{
    /// <summary>
    /// The bot service's result of a request (StatusCodeMapper maps the HTTP status to it, BotServiceClient3 answers
    /// ConnectionError when no response came and logs every status but OK, the success).
    /// </summary>
    public enum ResultStatus
    {
        UndefinedStatus,
        Success,
        OK = Success,
        ConnectionError,
        BadGateway,
        Conflict,
        NotFoundOnMessagingServer,
        InternalServerError,
        NotModified,
        BadRequest,
        PreconditionFailed,
        Forbidden,
        Unauthorized,
    }
}
