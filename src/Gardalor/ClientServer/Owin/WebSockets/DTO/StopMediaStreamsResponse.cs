using System;
using System.Collections.Generic;
using Gardalor.TypeExtensions;
using Common;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.Owin.WebSockets.DTO
{
  /// <summary>
  /// Описывает DTO-класс ответа на запрос остановки медиапотоков
  /// </summary>
  [Serializable]
  [GardalorSerializable]
  public class StopMediaStreamsResponse
  {
    /// <summary>
    /// Keeps the sequence as given; a lazy sequence is evaluated only when it is serialized.
    /// </summary>
    public StopMediaStreamsResponse(IEnumerable<Guid> successfullyStoppedStreams)
    {
      SuccessfullyStoppedStreams = successfullyStoppedStreams;
    }

    /// <summary>
    /// Список идентификаторов остановленных видеопотоков
    /// </summary>
    [JsonProperty("successfullyStoppedStreams")]
    public IEnumerable<Guid> SuccessfullyStoppedStreams { get; }
  }
}
