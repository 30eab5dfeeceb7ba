using System;
using Gardalor.TypeExtensions;
using Gardalor.ClientServer.Dto;
using Gardalor.IpDevices.Util;
using Common;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.Dto
{
  /// <summary>
  /// Описывает DTO-класс статистики поток данных видеопотока
  /// </summary>
  [Serializable]
  [GardalorSerializable]
  public class StreamStatisticsDto
  {
    /// <summary>
    /// Arguments come in a different order from the assignments below; the order has no effect
    /// because each sets a separate property.
    /// </summary>
    public StreamStatisticsDto(StreamTypes streamType, StreamsStatisticsStatus status, Resolution resolution)
    {
      StreamType = streamType;
      Resolution = resolution;
      Status = status;
    }
    /// <summary>
    /// Тип потока
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StreamTypes StreamType { get; set; }
    
    /// <summary>
    /// Статус
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StreamsStatisticsStatus Status { get; set; }

    /// <summary>
    /// Разрешение потока
    /// </summary>
    public Resolution Resolution { get; set; }
  }
}
