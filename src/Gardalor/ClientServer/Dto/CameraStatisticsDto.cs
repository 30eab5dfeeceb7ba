using System;
using System.Collections.Generic;
using Gardalor.TypeExtensions;
using Gardalor.ClientServer.Dto;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.Dto
{
  /// <summary>
  /// Описывает DTO-класс статистики камеры
  /// </summary>
  [Serializable]
  [GardalorSerializable]
  public class CameraStatisticsDto
  {
    /// <summary>
    /// Takes the stream list as given, with no copy or null check; the waiting result passes null
    /// here, so readers must allow a missing list.
    /// </summary>
    public CameraStatisticsDto(Guid cameraId, StreamsStatisticsStatus status, List<StreamStatisticsDto> streamsStatistics)
    {
      CameraId = cameraId;
      Status = status;
      StreamsStatistics = streamsStatistics;
    }
    
    /// <summary>
    /// Идентификатор камеры
    /// </summary>
    public Guid CameraId { get; set; }

    /// <summary>
    /// Статус
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StreamsStatisticsStatus Status { get; }

    /// <summary>
    /// Статистика по потокам камеры
    /// </summary>
    public List<StreamStatisticsDto> StreamsStatistics { get; }
  }
}
