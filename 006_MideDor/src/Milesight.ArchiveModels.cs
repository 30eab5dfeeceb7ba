/*
 * Deserializes a JSON response into a DataTablesResponse, converts each entry of its Data list to
 * an ArchiveFragment, and keeps only fragments whose start and end times differ.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Newtonsoft.Json;
using MideDor.DevCon.Milesight.Models.MS_C2972_xxx.Archive.DataObjects;

internal static class ArchiveFragmentParser
{
	public static List<ArchiveFragment> ParseArchiveFragments(string resultRaw)
	{
		var result = JsonConvert.DeserializeObject<DataTablesResponse>(resultRaw);

		var retval = new List<ArchiveFragment>();

		foreach (ArchiveFragmentParameters frag in result.Data)
		{
			var parsedFrag = frag.ToArchiveFragment();
			if (parsedFrag.StartTime != parsedFrag.EndTime)
			{
				retval.Add(parsedFrag);	
			}
		}

		return retval;
	}
}
