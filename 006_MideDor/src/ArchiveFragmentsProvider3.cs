/*
 * Lists the files on the archive client and reads two twelve-digit timestamps from each file name.
 * The first is the fragment start and the second its end. Both are converted to UTC, and a
 * fragment is returned only when it overlaps the requested range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using ArchiveClient = FtpFileClient;

class ArchiveFragmentsProvider3 : ArchiveFragmentProvider
{
	readonly ArchiveClient _archiveClient;
	/// <summary>
	/// Each twelve-digit group is read with the format MMddyyHHmmss. The regex checks only for
	/// digits, so an impossible value such as month 13 makes ParseExact throw.
	/// </summary>
	readonly Regex _fileNameRegex = new Regex(@"(?<startTime>\d{12})_(?<endTime>\d{12})");

	public ArchiveFragmentsProvider3(ConnectionParameters conParams) : base(conParams)
	{
		_archiveClient = new ArchiveClient(conParams);
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		List<string> fileNames = _archiveClient.GetRemoteFileList();

		foreach(string fileName in fileNames)
		{
			Match match = _fileNameRegex.Match(fileName);
			if (match.Success)
			{
				DateTime localStart = DateTime.ParseExact(match.Groups["startTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);
				DateTime localEnd = DateTime.ParseExact(match.Groups["endTime"].Value, "MMddyyHHmmss", CultureInfo.InvariantCulture);

				// ParseExact yields an Unspecified kind, which ToUniversalTime treats as local
				// time before shifting it to UTC.
				DateTime start = localStart.ToUniversalTime();
				DateTime end = localEnd.ToUniversalTime();

				// The overlap test is strict, so a file ending exactly at from, or starting
				// exactly at to, is left out.
				if (from < end && start < to)
				{
					fragments.Add(new ArchiveFragment(start, end));
				}
			}
		}

		return fragments;
	}
}
