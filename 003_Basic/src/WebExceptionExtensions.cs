/*
 * Gets the HTTP status code from a WebException. It returns null when there is no response and
 * throws InvalidCastException, naming the actual type, when the response is not an
 * HttpWebResponse.
 */
using System;
using System.Net;

public static class WebExceptionExtensions
{
    public static HttpStatusCode? GetResponseStatusCode(this WebException exception_)
    {
        if (exception_.Response == null)
            return null;

        var httpWebResponse = exception_.Response as HttpWebResponse;

        if (httpWebResponse == null)
            throw new InvalidCastException($"Ответ устройства не является Http-ответом. Тип ответа: {exception_.Response.GetType()}");

        return httpWebResponse.StatusCode;
    }
}
