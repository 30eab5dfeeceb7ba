using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

/// <summary>
/// A LAPI camera's archive fragment list (006 RecordSearchArchive.cs, HilloArchive.cs): each reader gives the search path
/// for a UTC range in the camera's time zone; the zone and the parse of the answer are the built ArchiveHelper's.
/// </summary>
public abstract class ArchiveFragmentReader3
{
	private static readonly HttpResponseReader HttpClient = new HttpResponseReader();
	private readonly ConnectionParameters _connParams;

	protected ArchiveFragmentReader3(ConnectionParameters connParams)
	{
		_connParams = connParams;
	}

	internal abstract string BuildRecordSearchUrl(DateTime startTimeUtc, DateTime endTimeUtc, TimeZoneInfo timeZone);

	public List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc)
	{
		TimeZoneInfo cameraTimeZone = ArchiveHelper.GetCameraTimeZone(_connParams);
		string answer = CgiRequestExecutor.ExecuteGetRequest(HttpClient, _connParams, BuildRecordSearchUrl(startTimeUtc, endTimeUtc, cameraTimeZone));
		return ArchiveHelper.ParseArchiveFragments(answer, cameraTimeZone);
	}
}
