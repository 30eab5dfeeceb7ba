/*
 * Asks the camera for the recordings on its SD disk that overlap a time window and turns the XML
 * reply into a sorted list of start/end fragments. A missing root or recordings element gives an
 * empty list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using Basic.Streaming;
using Basic.Web;

public class AxisArchiveProvider : ArchiveFragmentProvider
{
	public AxisArchiveProvider(ConnectionParameters conParams)
		: base(conParams)
	{
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime b, DateTime c)
	{
		string relativeAddr = $"/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime={b:o}&stoptime={c:o}&sortorder=ascending";
		// Multi-channel servers restrict the list to this connection's channel.
		if (ConParams.IsMultiChannelServer)
		{
			relativeAddr = relativeAddr + "&source=" + ConParams.ChannelNum;
		}
		HttpResponseReader responseReader = new HttpResponseReader(false);
		RequestSettings httpRequest = new RequestSettings(ConParams, relativeAddr);
		WebRequest webRequest = WebRequestFactory.CreateGetRequest(httpRequest);
		string response = responseReader.DownloadString(webRequest);
		// A null or empty reply is treated as a failed request, not as an empty archive.
		if (string.IsNullOrEmpty(response))
		{
			throw new ConnectionException("Не удалось поулчить список фрагментов");
		}
		XElement root;
		// DTDs are skipped and no external resources are resolved while parsing the reply.
		XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
		{
			DtdProcessing = DtdProcessing.Ignore,
			XmlResolver = null
		};
		using (XmlReader xmlReader = XmlReader.Create(new StringReader(response), xmlReaderSettings))
		{
			root = XDocument.Load(xmlReader).Root;
		}
		List<ArchiveFragment> fragments = new List<ArchiveFragment>();
		if (root != null)
		{
			XElement recordings = root.Element("recordings");
			if (recordings != null)
			{
				foreach (XElement recording in recordings.Descendants("recording"))
				{
					// Each recording element needs both attributes; a missing one makes .Value
					// throw.
					string startText = recording.Attribute("starttime").Value;
					string stopText = recording.Attribute("stoptime").Value;
					if (!string.IsNullOrEmpty(startText))
					{
						// RoundtripKind keeps the kind written in the text, so a trailing "Z"
						// yields a Utc value.
						DateTime startTime = DateTime.Parse(startText, null, DateTimeStyles.RoundtripKind);
						// An empty stoptime marks a recording still in progress; its end is taken
						// as two minutes before the current UTC time.
						DateTime endTime = ((!string.IsNullOrEmpty(stopText)) ? DateTime.Parse(stopText, null, DateTimeStyles.RoundtripKind) : DateTime.UtcNow.AddMinutes(-2.0));
						fragments.Add(new ArchiveFragment(startTime, endTime));
						continue;
					}
					// An empty starttime ends the scan, so that recording and every later one are
					// left out.
					break;
				}
			}
		}
		// Sorted here too, so the result does not depend on the order the camera returns.
		FragmentSorter.Sort(fragments);
		return fragments;
	}
}
