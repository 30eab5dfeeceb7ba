using System.Collections.Generic;
using System.IO;
using System.Net;

/// <summary>
/// Интерфейс для выполнения CGI-запросов
/// </summary>
public interface ICgiCommandExecutor
{
	/// <summary>
	/// Выполняет CGI-запрос и возвращает полученные данные в виде строки
	/// </summary>
	/// <param name="request">Объект запроса</param>
	/// <param name="options">Опции запроса</param>
	/// <param name="requestParams">Параметры HTTP-заголовка запроса</param>
	/// <param name="cookies">Cookie, отправляемые вместе с CGI-запросом</param>
	/// <returns>Ответ на CGI-запрос в виде строки</returns>
	string ExecuteText(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null);

	/// <summary>
	/// Выполняет CGI-запрос и возвращает полученные данные в виде массива байт
	/// </summary>
	/// <param name="request">Объект запроса</param>
	/// <param name="options">Опции запроса</param>
	/// <param name="requestParams">Параметры HTTP-заголовка запроса</param>
	/// <param name="cookies">Cookie, отправляемые вместе с CGI-запросом</param>
	/// <returns>Ответ на CGI-запрос в виде массива байт</returns>
	byte[] ExecuteBytes(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null);

	/// <summary>
	/// Выполняет CGI-запрос и возвращает полученные данные в виде потока
	/// </summary>
	/// <param name="request">Объект запроса</param>
	/// <param name="options">Опции запроса</param>
	/// <param name="requestParams">Параметры HTTP-заголовка запроса</param>
	/// <param name="cookies">Cookie, отправляемые вместе с CGI-запросом</param>
	/// <returns>Поток данных, полученных в ответ на CGI-запрос</returns>
	Stream ExecuteStream(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null);

	/// <summary>
	/// Runs the request and returns the response as a list of strings. The optional arguments have
	/// the same meaning as in ExecuteText.
	/// </summary>
	List<string> ExecuteLines(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null);

	/// <summary>
	/// Извлекает Cookie из объекта запроса
	/// </summary>
	/// <param name="request">Объект запроса</param>
	/// <param name="options">Опции запроса</param>
	/// <returns>Cловарь, содержащий имя и значение Cookie</returns>
	Dictionary<string, string> ExecuteHeaders(WebRequest request, WebRequestData options);

	/// <summary>
	/// Like ExecuteHeaders, but also takes HTTP header parameters and cookies to send with the
	/// request.
	/// </summary>
	Dictionary<string, string> ExecuteHeadersWithCookies(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null);
}
