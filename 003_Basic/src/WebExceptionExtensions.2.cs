using System;
using System.Net;
/// <summary>
/// Extensions для WebException
/// </summary>
public static class WebExceptionExtensions
{
	/// <summary>
	/// Возвращает код ответа от веб-сервера
	/// </summary>
	/// <param name="exception">Эклемпляр WebException-а</param>
	/// <returns>Код ответа</returns>
	public static HttpStatusCode? GetHttpStatusCode(this WebException exception)
	{
		// No response at all (timeout, refused connection) yields null rather than a code.
		if (exception.Response == null)
		{
			return null;
		}

		var response = exception.Response as HttpWebResponse;

		if (response == null)
		{
			// A non-HTTP response is treated as an error rather than returning null, so callers
			// can tell it apart from a missing response.
			throw new InvalidCastException(string.Format("Ответ устройства не является Http-ответом. Тип ответа: {0}", exception.Response.GetType()));
		}

		return response.StatusCode;
	}
}
