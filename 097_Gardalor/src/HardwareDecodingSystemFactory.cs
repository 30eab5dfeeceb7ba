using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;

/// <summary>
/// Фабрика локальных (т.е. без использования разделяемой памяти) систем декодирования,
/// буферизующих раскодированные изображения
/// </summary>
class HardwareDecodingSystemFactory : IDecodingSystemFactory
{
	/// <summary>
	/// Создать систему декодирования, которая вкладывается в системы ниже по иерархии
	/// </summary>
	public _5uvAWLseQESCapDyy4keMypkXwN CreateDecodingSystem(ChannelStreamTypes streamType
        , Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode
        , DecodingSubscriber subscriber)
	{
	    // Hardware decoding is chosen per subscriber, from the subscriber's own setting.
	    var isUseVideoCardDecoding = subscriber._hlJ5nniL5RRHTUYAHKoiqoQz6yD.IsUseVideoCardDecoding;
		// The rotation mode is accepted but not passed on by this factory.
		return new _Ig8ofey6oIYa2Du7i07R22IH8aH(streamType, srcId, maxRawFramesInQueue
            , isUseVideoCardDecoding);
	}
}
