/*
 * Turns a camera parameter listing into stream names by finding each "ChannelN.Resolution" key and
 * producing "Stream N".
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class ChannelResolutionParser
{
	public static bool TryParseStreamNames(string b, out List<string> c)
	{
		c = null;
		if (string.IsNullOrEmpty(b))
		{
			return false;
		}
		// Null, empty or matchless input returns false with c null. Duplicates are kept in text
		// order, so "Channel1.Resolution" then "Channel2.Resolution" give "Stream 1", "Stream 2".
		MatchCollection matchCollection = Regex.Matches(b, "Channel(?<streamNumber>\\d+)\\.Resolution");
		if (matchCollection.Count == 0)
		{
			return false;
		}
		c = new List<string>();
		foreach (Match channelMatch in matchCollection)
		{
			string streamNumber = channelMatch.Groups["streamNumber"].Value;
			c.Add($"Stream {streamNumber}");
		}
		return true;
	}
}
