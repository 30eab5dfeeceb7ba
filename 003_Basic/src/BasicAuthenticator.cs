/// <summary>
/// Basic-аутентификация
/// </summary>
public class BasicAuthenticator : IStringProcessor
{
	/// <summary>
	/// Параметры авторизации
	/// </summary>
	public System.Net.NetworkCredential Credential { get; private set; }

	/// <summary>
	/// Задает заголовок аутентификации
	/// </summary>
	/// <param name="method">HTTP-метод запроса</param>
	/// <returns>
	/// Строка заголовка аутентификации
	/// </returns>
	public string Process(string method)
	{
		// The header is rebuilt on every call from the current credential; the method argument is
		// not used.
		return "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Credential.UserName, Credential.Password);
	}

	/// <summary>
	/// Инициализирует новый экземпляр <see cref="BasicAuthenticator"/> класса.
	/// </summary>
	/// <param name="credential">Параметры авторизации</param>
	public BasicAuthenticator(System.Net.NetworkCredential credential)
	{
		Credential = credential;
	}
}
