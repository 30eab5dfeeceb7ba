using System;

/// <summary>
/// Names, sizes and timeouts shared by server and client processes; both sides must use the same
/// values.
/// </summary>
public static class ServerConstants
{
  /// <summary>
  /// Минимальная длина кадра во внутренней raw-памяти (буфере).
  /// </summary>
  public const int SmallBufferSize = 8192; //8 KB

  /// <summary>
  /// Максимальная длина кадра во внутренней raw-памяти (буфере).
  /// </summary>
  public const int LargeBufferSize = 262144; // 256KB

  /// <summary>
  /// (const) Количество декодированных видеокадров, хранящихся во внутренней raw-памяти (буфере).
  /// </summary>
  public const int MaxRetryCount = 5;

  /// <summary>
  /// (const) Префикс общей памяти(в mapped файле) для передачи команд между клиентом и сервером
  /// </summary>
  public const string CommandsMemoryObjectNamePrefix = "Commands_";

  /// <summary>
  /// (const) Префикс общей памяти(в mapped файле), наличие которой сигнализирует о готовности сервера воспринимать команды
  /// </summary>
  public const string CommandsResultsPrefix = "CommandsResults_";

  /// <summary>
  /// (const) Префикс имени мьютекса, ждоторый образуется добавление имени этого клиента сервера
  /// </summary>
  public const string CommandsMutexPrefix = @"Global\CommandsMutex_";

  /// <summary>
  /// (const) Префикс имени общей памяти(в mapped файле), через нее передаются кадры
  /// </summary>
  public const string RawFramesPrefix = "RawFrames_";

  /// <summary>
  /// (const) Префикс имени совместно используемой памяти(в mapped файле), через нее передаются какды
  /// </summary>
  public const string DecodedFramesPrefix = "DecodedFrames_";

  /// <summary>
  /// (const) Имя совместно используемого системой файла для информации, используемой модулем выбора режима обработки (программная или DXVA)
  /// </summary>
  public const string SharedDxvaInfoFileName = "SharedDxvaInfoFile";

  /// <summary>
  /// (const) Имя мьютекса используемового для совместного доступа к dxva info файлу
  /// </summary>
  public const string SharedDxvaInfoMutexName = @"Global\SharedDxvaInfoMutex";

  /// <summary>
  /// (const) Имя мьютекса, используемого для ожидания подключения клиентов в отдельном процессе
  /// </summary>
  public const string DecodingServerAppMutexName = "DecodingServerAppMutex";

  /// <summary>
  /// (const) Имя мьютекса, используемого для ожидания подключения клиентов во встроенном процессе (Decoder.dll)
  /// </summary>
  public const string DecodingServerEmbeddedMutexName = @"Global\DecodingServerEmbeddedMutex";

  /// <summary>
  /// (const) Имя мьютекса, используемого для идентификации по другим програмнным компонентам системы, 
  /// что запущены декодеры.
  /// </summary>
  public const string DecodingClientAppMutexName = "DecodingClientAppMutex";

  /// <summary>
  /// (const) Используемый исключительно для проверки id для id серверов от id клиентов
  /// </summary>
  public static Guid ProtocolId = Guid.Parse("26076775-F1AB-4E32-85E9-72E7849F01E2");

  /// <summary>
  /// Таймаут ожидания доступа к общему ресурсу
  /// </summary>
  public static TimeSpan ShortTimeout = TimeSpan.FromSeconds(5);

  /// <summary>
  /// Таймаут записи кадра во внутреннюю raw-память (буфер)
  /// </summary>
  public static TimeSpan MediumTimeout = TimeSpan.FromSeconds(10);

  /// <summary>
  /// Таймаут чтения(ожидания появления) кадра из внутренней raw-памяти (буфера)
  /// </summary>
  public static TimeSpan LongTimeout = TimeSpan.FromSeconds(30);

  /// <summary>
  /// Таймаут выполнения операции над команда со стороны клиента
  /// </summary>
  public static TimeSpan ResponseTimeout = TimeSpan.FromSeconds(20);
}
