using System;

/// <summary>
/// Исключение, связанное с клиентом.
/// </summary>
class ClientException : Gardalor.GardalorException
{
    /// <summary>
    /// Создает новый экземпляр <c>ClientException</c>.
    /// </summary>
    public ClientException()
    {
    }

    /// <summary>
    /// Создает новый экземпляр <c>ClientException</c>.
    /// </summary>
    public ClientException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Создает новый экземпляр <c>ClientException</c> с указанным сообщением и исключением, спровоцировавшим это исключение.
    /// </summary>
    public ClientException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
}
