/*
 * Turns a play request's parameters into RTSP headers: a Range header starting at the event's
 * time, given only when position is the sole parameter asked for.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Gardalor.ClientServer.Rtsp.Exceptions;

static class RequestExtensions
{
    public static NameValueCollection CreateRangeHeaders(EventFrame playDescriptor, string[] parameters)
    {
        if (parameters.Length == 0)
            return new NameValueCollection();

        // Any other parameter name rejects the whole request with a bad-request error.
        if (!parameters.All(p => p == "position"))
        {
            var notSupportedParameters = String.Join(", ", parameters);
            throw new RtspBadRequestException(string.Format("Parameters {0} are not supported.", notSupportedParameters));
        }

        var fromTime = playDescriptor?.Time;
        if (!fromTime.HasValue)
            return new NameValueCollection();

        // The time is formatted as given and suffixed with Z; it is not converted to UTC here.
        const string tPrefix = "clock={0:yyyyMMddTHHmmss}Z";
        return new NameValueCollection { { "Range", string.Format(tPrefix, fromTime.Value) } };
    }
}
