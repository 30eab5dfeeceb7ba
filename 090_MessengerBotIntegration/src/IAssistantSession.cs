using Gardalor;

/// <summary>
/// Сессия ассистента.
/// </summary>
internal interface IAssistantSession : IService
{
    /// <summary>
    /// Начать сессию.
    /// </summary>
    void StartSession();

    /// <summary>
    /// Завершить сессию.
    /// </summary>
    void EndSession();
}
