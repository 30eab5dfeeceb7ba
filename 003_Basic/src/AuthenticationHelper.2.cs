using System.Net;
using System.Security.Cryptography;
using System.Text;
using Gardalor;
/// <summary>
/// Extensions для хеширования
/// </summary>
public static class AuthenticationHelper
{
	/// <summary>
	/// Возвращает base64 строку, которая определяется как base64(user:password)
	/// </summary>
	/// <param name="user">Имя пользователя</param>
	/// <param name="password">Пароль пользователя</param>
	/// <returns>строка</returns>
	public static string CreateBasicAuthValue(string user, string password)
	{
		// ASCII encoding turns non-ASCII characters in the user name or password into '?' before
		// encoding.
		return Base64Helper.ToBase64Ascii(string.Format("{0}:{1}", user, password));
	}

	/// <summary>
	/// Возвращает base64 строку, которая определяется как base64(user:password)
	/// </summary>
	/// <param name="credential">Данные для авторизации</param>
	/// <returns>строка</returns>
	public static string CreateBasicAuthValue(NetworkCredential credential)
	{
		// Throws if credential is null.
		return CreateBasicAuthValue(credential.UserName, credential.Password);
	}

	/// <summary>
	/// Возвращает строку хэша MD5
	/// </summary>
	/// <param name="text">Строка для хэша</param>
	/// <returns>Строка хэша</returns>
	public static string ComputeMd5Hash(string text)
	{
		return MD5Helper.MD5Hash(text);
	}

	/// <summary>
	/// Возвращает байтовый массив после хэширования по MD5
	/// </summary>
	/// <param name="text">Строка для хэша</param>
	/// <returns>Байтовый массив</returns>
	public static byte[] ComputeMd5HashBytes(string text)
	{
		return MD5Helper.MD5HashBytes(text);
	}

	/// <summary>
	/// Возвращает шестнадцатеричную строку хэша SHA256
	/// </summary>
	/// <param name="text">Строка для хэша</param>
	/// <returns>Строка хэша</returns>
	public static string ComputeSha256Hex(string text)
	{
		var hash = ComputeSha256Bytes(text);

		var builder = new StringBuilder(hash.Length * 2);

		foreach (var value in hash)
		{
			// Uppercase hex, 64 characters for a SHA-256 hash, e.g. byte 10 becomes "0A".
			builder.Append(value.ToString("X2"));
		}

		return builder.ToString();
	}

	/// <summary>
	/// Возвращает байтовый массив после хэширования по SHA256
	/// </summary>
	/// <param name="text">Строка для хэша</param>
	/// <returns>Байтовый массив</returns>
	public static byte[] ComputeSha256Bytes(string text)
	{
		using (var sha256 = new SHA256CryptoServiceProvider())
		{
			return sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
		}
	}


	/// <summary>
	/// Хэширует параметры провайдера для проверки в запросе авторизации provider=veldedor
	/// </summary>
	/// <param name="username">Логин</param>
	/// <param name="password">Пароль</param>
	/// <param name="realm">Сервер</param>
	/// <param name="nonce">Одноразовый идентификатор авторизationного запроса</param>
	/// <param name="method">HTTP метод</param>
	/// <param name="uri">URI для заголовка авторизации</param>
	/// <param name="digestUri">URI для вычисления хэша</param>
	/// <returns>Строка хэша</returns>
	public static string BuildDigestAuthorization(string username, string password, string realm, string nonce, string method, string uri, string digestUri)
	{
		// HA1 = MD5(user:realm:password), lowercased since the digest is computed over lowercase
		// hex strings.
		var partHASH1 = MD5Helper.MD5Hash(username + ":" + realm + ":" + password).ToLower();

		// digestUri goes into the hash while uri goes into the header, so the two may differ as
		// the server expects.
		var partHASH2 = MD5Helper.MD5Hash(method + ":" + digestUri).ToLower();

		// Without qop the response is MD5(HA1:nonce:HA2), with no nc or cnonce.
		var digestResponse = MD5Helper.MD5Hash(partHASH1 + ":" + nonce + ":" + partHASH2).ToLower();

		return string.Format("username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"", username, realm, nonce, uri, digestResponse);
	}

	/// <summary>
	/// Хэширует параметры провайдера для проверки в запросе авторизации provider=general
	/// </summary>
	/// <param name="username">Логин</param>
	/// <param name="password">Пароль</param>
	/// <param name="realm">Сервер</param>
	/// <param name="nonce">Одноразовый идентификатор авторизationного запроса</param>
	/// <param name="ncount">Номер подключения</param>
	/// <param name="cnonce">Уникальный идентификатор подключения</param>
	/// <param name="qop">Quality of protection - тип соединения</param>
	/// <param name="method">HTTP метод</param>
	/// <param name="uri">URI для заголовка авторизации</param>
	/// <param name="digestUri">URI для вычисления хэша</param>
	/// <returns>Строка хэша</returns>
	public static string BuildQopDigestAuthorization(string username, string password, string realm, string nonce, int ncount, string cnonce, string qop, string method, string uri, string digestUri)
	{
		var partHASH1 = MD5Helper.MD5Hash(username + ":" + realm + ":" + password).ToLower();

		var partHASH2 = MD5Helper.MD5Hash(method + ":" + digestUri).ToLower();

		// nc is eight hex digits, e.g. 1 becomes "00000001"; the same format is used in the header
		// so both agree.
		var digestResponse = MD5Helper.MD5Hash(partHASH1 + ":" + nonce + ":" + ncount.ToString("X8") + ":" + cnonce + ":" + qop + ":" + partHASH2).ToLower();

		// nc is quoted here, matching the format these devices accept.
		return string.Format("username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", cnonce=\"{4}\", nc=\"{5:X8}\", qop=\"{6}\", response=\"{7}\"", username, realm, nonce, uri, cnonce, ncount, qop, digestResponse);
	}
}
