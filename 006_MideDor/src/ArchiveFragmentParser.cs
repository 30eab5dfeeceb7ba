/*
 * Turns a JSON table response into archive fragments by converting each data row. Rows whose start
 * and end times are equal are dropped.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Newtonsoft.Json;
using MideDor.DevCon.Milesight.Models.MS_C2972_xxx.Archive.DataObjects;

static class ArchiveFragmentParser
{
	public static List<ArchiveFragment> ParseArchiveFragments(string json)
	{
		DataTablesResponse response = JsonConvert.DeserializeObject<DataTablesResponse>(json);
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();

		foreach (ArchiveFragmentParameters parameters in response.Data)
		{
			ArchiveFragment fragment = parameters.ToArchiveFragment();
			// Zero-length fragments are skipped, so an empty or all-zero-length page yields an
			// empty list.
			if (fragment.StartTime != fragment.EndTime)
			{
				fragments.Add(fragment);
			}
		}

		return fragments;
	}
}
