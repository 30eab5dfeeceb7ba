using System;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Exceptions;

/// <summary>
/// Менеджер создающий объекты выполняющие аутентификацию 
/// </summary>
public class AuthenticationParser
{
	/// <summary>
	/// qop is optional in the group; realm, nonce and qop must be quoted, and nonce must contain
	/// no spaces to be captured.
	/// </summary>
	private readonly Regex _digestValueParserRegex = new Regex("Digest\\s+realm=\"(?<realm>[^\"]*)\".*?nonce=\"(?<nonce>\\S+)\"(.*qop=\"(?<qop>[^\"]+)\")?", RegexOptions.IgnoreCase);

	/// <summary>
	/// Параметры авторизации
	/// </summary>
	public NetworkCredential Credential { get; private set; }

	/// <summary>
	/// Url запроса
	/// </summary>
	public String RequestUri { get; private set; }

	/// <summary>
	/// Инициализирует новый экземпляр <see cref="AuthenticationParser"/> класса.
	/// </summary>
	/// <param name="credential">Данные для авторизации</param>
	/// <param name="uri">Uri назначения запроса</param>
	public AuthenticationParser(NetworkCredential credential, String uri)
	{
		RequestUri = uri;
		Credential = credential;
	}

	/// <summary>
	/// Создает механизм аутентификации HTTP-запросов на основе заголовка WWW-Authenticate из ответа на HTTP-запрос.
	/// </summary>
	/// <param name="response">Ответ на HTTP-запрос</param>
	/// <returns>Механизм аутентификации HTTP-запросов</returns>
	/// <exception cref="ArgumentNullException">response</exception>
	/// <exception cref="ParsingException">Не удалось распарсить параметры Digest-аутентификации</exception>
	/// <exception cref="UnsupportedException">Неизвестный тип аутентификации</exception>
	public IStringProcessor GetAuthenticationProvider(String response)
	{
		if (response == null)
			throw new ArgumentNullException("response");

		// Digest is checked before Basic, so a header offering both schemes selects Digest.
		if (response.Contains("Digest"))
		{
			var match = _digestValueParserRegex.Match(response);

			if (match.Groups["realm"].Success && match.Groups["nonce"].Success)
			{
				var realm = match.Groups["realm"].Value;
				var nonce = match.Groups["nonce"].Value;

				if (match.Groups["qop"].Success)
				{
					var qop = match.Groups["qop"].Value;
					// Only qop "auth" is accepted, compared case-insensitively, alone or within a
					// list of values such as "auth,auth-int".
					var authOffered = false;
					foreach (var option in qop.Split(','))
					{
						if (String.Compare(option.Trim(), "auth", StringComparison.InvariantCultureIgnoreCase) == 0)
							authOffered = true;
					}

					if (!authOffered)
					{
						throw new UnsupportedException(String.Format("Не поддерживаемое значение поля qop = {0}", qop));
					}

					return new DigestAuthenticator2(Credential, realm, nonce, "auth", RequestUri);
				}

				// Without qop, the header is built in the form that has no nonce count and no
				// cnonce.
				return new DigestAuthenticator2(Credential, realm, nonce, null, RequestUri);
			}

			throw new ParsingException("Не удалось распарсить параметры Digest-аутентификации");
		}

		// This is a substring test, so "Basic" anywhere in the text matches.
		if (response.Contains("Basic"))
			return new BasicAuthenticator(Credential);

		throw new UnsupportedException("Неизвестный тип аутентификации");
	}
}
