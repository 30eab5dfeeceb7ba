using System;
using System.Collections.Generic;
using System.Globalization;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The base of the HTTP controllers that answer a signed-in user's search of the archive's events
    /// (SpecialArchiveEventsRequestProcessor): the answer's headers are set (ConfigureResponse) before the processor
    /// reads its query and writes the events; a missing or bad parameter is answered 400 with its reason.
    /// </summary>
    internal abstract class ArchiveEventsControllerBase : AuthorizedRequestProcessor
    {
        protected ArchiveEventsControllerBase(RequestValidator requestValidator, IAuthorizator authorizator,
            IChannelsConfigReader channelsConfigReader)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
        }

        /// <summary>The signed-in user the request comes from.</summary>
        protected User User => CurrentUser;

        protected override void InitializeRequest()
        {
            ConfigureResponse();
        }

        /// <summary>Sets the answer's headers before the request is processed.</summary>
        protected abstract void ConfigureResponse();

        /// <summary>The headers every answer of the server carries.</summary>
        protected void SendHeaders()
        {
            WriteCorsHeaders();
        }

        /// <summary>A search needs its parameters: a request without a query is answered 400.</summary>
        protected bool TryValidateRequestParameters()
        {
            if (HttpRequestContext.RawUrl.IndexOf('?') != -1)
                return true;
            SendResponse("Input parameters required");
            return false;
        }

        /// <summary>
        /// Reads a time of the query in the server's request format (dd.MM.yyyy H:mm:ss, optionally with milliseconds,
        /// UTC); a missing or bad one is answered 400.
        /// </summary>
        protected bool TryParseParameter(string name, out DateTime value)
        {
            value = DateTime.MinValue;
            Dictionary<string, string> parameters = GetParameters();
            if (!parameters.ContainsKey(name))
            {
                SendResponse("Parameter \"" + name + "\" should be determined in URL query");
                return false;
            }
            const DateTimeStyles styles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
            if (DateTime.TryParseExact(parameters[name], "dd.MM.yyyy H:mm:ss.fff", CultureInfo.InvariantCulture, styles, out value)
                || DateTime.TryParseExact(parameters[name], "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, styles, out value))
                return true;
            SendResponse("Parsing \"" + name + "\" parameter has failed");
            return false;
        }

        /// <summary>Answers 400 with the reason (no body has been written yet, so the answer is not chunked).</summary>
        protected void SendResponse(string message)
        {
            HttpResponse.SendChunked = false;
            SendError(message);
        }
    }
}
