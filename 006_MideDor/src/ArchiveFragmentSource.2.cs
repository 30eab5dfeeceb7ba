using System;
using System.Collections.Generic;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;

/// <summary>
/// Видеохранилище
/// </summary>
public class ArchiveFragmentSource : ArchiveProviderBase
{
	public ArchiveFragmentSource(ConnectionParameters conParams)
		: base(conParams) { }

	/// <summary>
	/// Получить список фрагментов
	/// </summary>
	/// <param name="start">Начало временного интервала</param>
	/// <param name="stop">Конец временного интервала</param>
	/// <returns>Список фрагментов</returns>
	public override List<ArchiveFragment> ReadArchiveFragments(DateTime start, DateTime stop)
	{
		// Nothing is cached here, so every call queries the recorder again over the requested
		// days.
		return ArchiveFrameProvider.GetArchiveFragments(ConParams, start, stop);
	}
}
