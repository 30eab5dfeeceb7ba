using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class MobotixArchiveProvider : ArchiveProviderBase
{
	private static readonly HttpRequestSender RequestSender = new HttpRequestSender();

	public MobotixArchiveProvider(ConnectionParameters conParams) : base(conParams)
	{
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		// The device expects local time as text; this is the fixed upper bound for every page.
		var start = to.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		
		var retval = new List<ArchiveFragment>();
		
		var tStart = from;
		for (;;)
		{
			// ReSharper disable once LocalizableElement
			var tStartStr = tStart.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			
			var requestString =
				$"/vb.htm?page=sdexplorer&maintype=0&time_start={tStartStr}&time_end={start}&iDisplayLength=60";
			var result = HttpRequestHelper.ExecuteGetRequest(
				RequestSender, ConParams, requestString);

			var parsed = ArchiveFragmentParser.ParseArchiveFragments(result)
				.Where(f => f.EndTime > tStart).ToList();
			if (parsed.Count == 0)
				break;
			
			retval.AddRange(parsed);
			// The next page starts at the last fragment's end, and the loop stops on a page with no
			// fragment ending after its start.
			tStart = retval.Last().EndTime;
		}

		return retval;
	}
}
