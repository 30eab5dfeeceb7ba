using System;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Методы расширения для StreamTypes
/// </summary>
public static class StreamTypeExtensions
{
  /// <summary>
  /// Возвращает значение ChannelStreamTypes соответствующее заднному потоку
  /// </summary>
  /// <param name="streamType"></param>
  public static ChannelStreamTypes ToPrimaryChannelType(this StreamTypes streamType)
  {
    // Live (non-archive) channel type for each stream.
    switch (streamType)
    {
      case StreamTypes.Main:
        return ChannelStreamTypes.Primary;

      case StreamTypes.Extra:
        return ChannelStreamTypes.ExtraStream;

      case StreamTypes.Extra2:
        return ChannelStreamTypes.Extra2Stream;

      case StreamTypes.Extra3:
        return ChannelStreamTypes.Extra3Stream;

      // Unrecognised stream types fall back to the main stream.
      default:
        return ChannelStreamTypes.Primary;
    }
  }

  /// <summary>
  /// Возвращает значение ChannelStreamTypes соответствующее заднному потоку
  /// </summary>
  /// <param name="streamType"></param>
  public static ChannelStreamTypes ToSecondaryChannelType(this StreamTypes streamType)
  {
    // The secondary (sound) counterpart of ToPrimaryChannelType, with the same fallback.
    switch (streamType)
    {
      case StreamTypes.Main:
        return ChannelStreamTypes.PrimarySecondary;

      case StreamTypes.Extra:
        return ChannelStreamTypes.ExtraArchiveStream;

      case StreamTypes.Extra2:
        return ChannelStreamTypes.Extra2ArchiveStream;

      case StreamTypes.Extra3:
        return ChannelStreamTypes.Extra3ArchiveStream;

      default:
        return ChannelStreamTypes.PrimarySecondary;
    }
  }

  /// <summary>
  /// Возвращает значение, смещённое на номер потока
  /// </summary>
  public static int ApplyStreamOffset(this StreamTypes StreamType, int defaultStreamType)
  {
    // Adds the stream index: Main +0, Extra +1, Extra2 +2, Extra3 +3. For example, Extra2 with 10
    // gives 12. Unknown types add nothing.
    switch (StreamType)
    {
      case StreamTypes.Main:
        return defaultStreamType;
      case StreamTypes.Extra:
        return defaultStreamType + 1;
      case StreamTypes.Extra2:
        return defaultStreamType + 2;
      case StreamTypes.Extra3:
        return defaultStreamType + 3;
      default:
        return defaultStreamType;
    }
  }
} //EndClass
