using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Get fragments that are stored on IpDevice
/// </summary>
internal class ArchiveFragmentProvider13 : ArchiveFragmentProvider
{
	private readonly ArchiveFragmentClient _fragmentClient;

	/// <summary>
	/// Fragment lookups are passed to a client that queries the recorder over HTTP.
	/// </summary>
	public ArchiveFragmentProvider13(ConnectionParameters conParams)
		: base(conParams)
	{
		_fragmentClient = new ArchiveFragmentClient(conParams);
	}

	/// <summary>
	/// Получение фрагментов видеопотоков, хранимых на видеорегистраторе.
	/// Дубликат существующего метода, но с доступом по REST API.
	/// </summary>
	/// <param name="startTime"></param>
	/// <param name="endTime"></param>
	/// <returns></returns>
	public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
	{
		// The recorder answers with its own list; each call makes a fresh request.
		return _fragmentClient.QueryArchiveFragments(startTime, endTime);
	}
}
