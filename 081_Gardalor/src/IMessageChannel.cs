using System;

/// <summary>
/// Канал обмена текстовыми сообщениями.
/// </summary>
internal interface IMessageChannel : IDisposable
{
    /// <summary>
    /// Принимает сообщение.
    /// </summary>
    string ReceiveMessage();

    /// <summary>
    /// Отправляет сообщение.
    /// </summary>
    void SendMessage(string text);
}
