/*
 * Fetches recording fragments from a device over HTTP and turns each one into a UTC start and stop
 * time pair. QueryArchiveFragments builds a CGI GET request for the time range and parses each
 * reply with the shared regex. It repeats the request with a growing offset while the reply
 * contains MOREDATA, and appends every page to one list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

class ArchiveFragmentLoader2
{
	
	readonly ConnectionParameters _conParams;
	readonly CgiWebClient _clientContext = new CgiWebClient();
	/// <summary>
	/// The lookbehinds keep the key and quote out of the captures, so each group holds only digits.
	/// Because . does not match a newline, one match cannot cross lines.
	/// </summary>
	internal static readonly Regex _Regex = new Regex(@"(?<=StartUTC="")(?<StartUTC>\d+).+(?<=StopUTC="")(?<StopUTC>\d+)", RegexOptions.CultureInvariant);
	
	
	public ArchiveFragmentLoader2(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}
	
	
	public List<ArchiveFragment> QueryArchiveFragments(DateTime start, DateTime end)
	{
		List<ArchiveFragment> result = new List<ArchiveFragment>();
		
		// This counts the fragments received so far and is sent as the last request argument, so
		// the next page starts after them. For example, it is 0 on the first request and 20 after
		// a page of 20 fragments.
		int time = 0;
		string resultString = String.Empty;
		
		do
		{
			uint utcFrom = UnixTimeConverter.ToUnixSecondsUInt32(start);
			uint utcTo = UnixTimeConverter.ToUnixSecondsUInt32(end);
			
			string requestString = String.Format("/cgi-bin/system?" 
			                                     + "USER={0}&PWD={1}" 
			                                     + "&V2_QUERYLS={2},{3},RECORDING,{4}", 
			                                     Uri.EscapeDataString(_conParams.Login ?? String.Empty), Uri.EscapeDataString(_conParams.Password ?? String.Empty), 
			                                     utcFrom, utcTo, time);
			
			resultString = HttpRequestExecutor.ExecuteGetRequest(_clientContext, _conParams, requestString);
			List<ArchiveFragment> list = ParseFragments(resultString);
			result.AddRange(list);
			
			// The loop stops at the first reply without MOREDATA; a reply with no matches adds
			// nothing to the list.
			time += list.Count;
		}
		while (IntParser.ContainsText(resultString, "MOREDATA"));
		
		return result;
	}
	
	internal static List<ArchiveFragment> ParseFragments(string str) 
	{
		MatchCollection mc = _Regex.Matches(str);
		List<ArchiveFragment> afs = new List<ArchiveFragment>();
		
		foreach (Match m in mc) 
		{
			afs.Add(_GetArchiveFragment(m));
		}
		
		return afs;
	}
	
	static ArchiveFragment _GetArchiveFragment(Match m) {
		string utc1 = m.Groups["StartUTC"].Value;
		// The digits are parsed as Int32 and read as Unix seconds in UTC.
		DateTime startTime = UnixTimeConverter.FromUnixSeconds((long)Int32.Parse(utc1), DateTimeKind.Utc);
		
		string utc2 = m.Groups["StopUTC"].Value;
		DateTime stopTime = UnixTimeConverter.FromUnixSeconds((long)Int32.Parse(utc2), DateTimeKind.Utc);
		
		return new ArchiveFragment(startTime, stopTime);
	}
}
