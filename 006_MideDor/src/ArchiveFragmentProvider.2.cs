using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class ArchiveFragmentProvider : ArchiveFragmentProviderBase
{
	private static readonly CgiCommandExecutor2 _cgiExecutor = new CgiCommandExecutor2();

	public ArchiveFragmentProvider(ConnectionParameters conParams)
		: base(conParams)
	{
	}

	public override List<ArchiveFragment> ListArchiveFragments(DateTime from, DateTime to)
	{
		// Times are sent in this machine's local time; the end bound stays the same for every
		// page.
		string endTime = to.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		DateTime current = from;

		// Pages hold at most 60 fragments. Each next page starts at the end time of the last
		// fragment collected, and the loop stops at the first page with no fragment ending after it.
		while (true)
		{
			string startTime = current.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
			string request = "/vb.htm?page=sdexplorer&maintype=0&time_start=" + startTime
				+ "&time_end=" + endTime + "&iDisplayLength=60";
			string response = CameraHttpClient2.ExecuteGetRequest(_cgiExecutor, ConParams, request);
			List<ArchiveFragment> page = ArchiveFragmentParser.ParseArchiveFragments(response)
				.Where(f => f.EndTime > current).ToList();

			if (page.Count == 0)
			{
				break;
			}

			fragments.AddRange(page);
			current = fragments.Last().EndTime;
		}

		return fragments;
	}
}
