using System;
using System.Net;

/// <summary>
/// Digest-аутентификация
/// </summary>
public class DigestAuthenticator2 : IStringProcessor
{
	/// <summary>
	/// Параметры авторизации
	/// </summary>
	public System.Net.NetworkCredential Credential { get; private set; }

	/// <summary>
	/// Адрес запроса
	/// </summary>
	public String RequestUri { get; private set; }

	/// <summary>
	/// Имя области
	/// </summary>
	public String Realm { get; private set; }

	/// <summary>
	/// Одноразовое случайное значение ответа сервера
	/// </summary>
	public String Nonce { get; private set; }

	/// <summary>
	/// Одноразовое случайное значение запроса клиента
	/// </summary>
	public String ClientNonce { get; private set; }

	/// <summary>
	/// Качество защиты (qop)
	/// </summary>
	public String Qop { get; private set; }

	/// <summary>
	/// Количество запросов авторизации
	/// </summary>
	private Int32 _nonceCount;

	/// <summary>
	/// Генерация заголовка аутентификации
	/// </summary>
	/// <param name="method">HTTP-метод запроса</param>
	/// <returns>Строка заголовка аутентификации</returns>
	/// <exception cref="ArgumentNullException">method</exception>
	public string Process(string method)
	{
		if (method == null)
			throw new ArgumentNullException("method");

		String authString;
		// Qop is null or "auth", depending on how the parser constructed this object.
		if (String.IsNullOrEmpty(Qop))
		{
			authString = AuthenticationHelper.BuildDigestAuthorization(Credential.UserName, Credential.Password, Realm, Nonce, method, RequestUri, RequestUri);
		}
		else
		{
			var userName = Credential.UserName;
			var password = Credential.Password;
			var realm = Realm;
			var nonce = Nonce;
			// The nonce count is incremented before use, so the first request sends 1, and every
			// call advances it, even when a request is retried.
			var clientNonce = ++_nonceCount;
			var cnonce = ClientNonce;
			var dataQop = Qop;

			authString = AuthenticationHelper.BuildDigestAuthorizationWithQop(userName, password, realm, nonce, clientNonce, cnonce, dataQop, method, RequestUri, RequestUri);
		}

		return "Digest " + authString;
	}

	/// <summary>
	/// Инициализирует новый экземпляр <see cref="DigestAuthenticator2"/> класса.
	/// </summary>
	/// <param name="credential">Параметры авторизации</param>
	/// <param name="realm">Имя области</param>
	/// <param name="serverNonce">Одноразовое случайное значение ответа сервера</param>
	/// <param name="dataQop">Качество защиты (qop)</param>
	/// <param name="uri">Адрес запроса</param>
	public DigestAuthenticator2(NetworkCredential credential, String realm, String serverNonce,
		String dataQop, String uri)
	{
		RequestUri = uri;
		Credential = credential;
		Qop = dataQop;
		Nonce = serverNonce;
		Realm = realm;

		var nonce = RandomSource.NextRandom();
		// The client nonce is fixed for the object's lifetime and written as eight lowercase hex
		// digits, e.g. 255 becomes "000000ff".
		ClientNonce = nonce.ToString("x8");
	}
}
