using System;

/// <summary>
/// Поставщик сессий чтения архива.
/// </summary>
internal interface ISessionProvider : IDisposable
{
    /// <summary>
    /// Открывает сессию чтения архива.
    /// </summary>
    IArchiveSessionReader OpenSession();
}
