using System.Threading.Tasks;

/// <summary>
/// Открывает сессию работы с модулем лиц. Полученный объект
/// освобождается через Dispose
/// </summary>
internal interface IModuleSessionOpener 
{
	/// <summary>
	/// Each call yields a new session, and the caller owns it and must dispose it once done.
	/// </summary>
	Task<IModuleSession> OpenSessionAsync();
}
