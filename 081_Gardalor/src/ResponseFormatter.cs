/*
 * Turns a response object into text and supplies the matching content type. Subclasses implement
 * Format and ContentType, and Create picks one subclass from the query values and request headers.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;

public abstract class ResponseFormatter {
    public abstract string Format(object value);

    public abstract string ContentType { get; }

    /// <summary>
    /// Checks run in order and the first match wins: responsetype=json, then a JSONP request, then
    /// an Accept header with application/xml, then one with application/json, and otherwise XML. An
    /// Accept header naming both types therefore gets XML. respondWithCrossDomain reaches only the
    /// XML formatter, where it switches on the default namespace.
    /// </summary>
    public static ResponseFormatter Create(Dictionary<string, string> queryDict, NameValueCollection headers, bool respondWithCrossDomain = false) {
        if (HttpRequestHelpers.HasQueryValue(queryDict, "responsetype", "json")) {
            return new JsonFormatter();
        }
        if (HttpRequestHelpers.IsJsonpRequest(queryDict)) {
            return new JsonpFormatter(queryDict);
        }
        if (HttpRequestHelpers.HeaderContains(headers, HttpRequestHeader.Accept, "application/xml")) {
            return new XmlFormatter(respondWithCrossDomain);
        }
        if (HttpRequestHelpers.HeaderContains(headers, HttpRequestHeader.Accept, "application/json")) {
            return new JsonFormatter();
        }
        return new XmlFormatter(respondWithCrossDomain);
    }
}
