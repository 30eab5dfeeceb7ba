/*
 * Supplies a camera's stream names as device capabilities through the Begin/End async pattern.
 * BeginGetCapabilities starts CameraCgiSession.GetProfilesXml on a delegate, and
 * EndGetCapabilities collects the XML into _streamInfo and parses stream names from it. Callers
 * must pass the IAsyncResult from Begin to End.
 */
using MideDor.DevCon.Brinevan.IO;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.PipeFramePrepareServices;
using Gardalor.IpDevices.IO;
using System;
using System.Collections.Generic;

public class StreamInfoService : CapabilitiesProviderBase
{
	private delegate bool StreamInfoDelegate(out string streamInfo);

	private readonly CameraCgiSession _cgiSession;

	private readonly StreamInfoService.StreamInfoDelegate _streamInfoDelegate;

	private string _streamInfo;

	public StreamInfoService(ConnectionParameters connectionParameters) : base(connectionParameters)
	{
		this._cgiSession = new CameraCgiSession(connectionParameters);
		this._streamInfoDelegate = new StreamInfoService.StreamInfoDelegate(this._cgiSession.GetProfilesXml);
	}

	public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
	{
		// The out argument is not filled here; the XML arrives only through EndInvoke.
		return this._streamInfoDelegate.BeginInvoke(out this._streamInfo, callback, state);
	}

	public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
	{
		List<string> list;
		bool flag = this._streamInfoDelegate.EndInvoke(out this._streamInfo, asyncResult);
		// The three fixed names are used when the fetch returns false or parsing finds no names.
		if (flag && ChannelResolutionParser.TryParseStreamNames(this._streamInfo, out list))
		{
			return new DeviceCapabilities(list);
		}
		list = new List<string>
		{
			"Stream 1",
			"Stream 2",
			"Stream 3"
		};
		return new DeviceCapabilities(list);
	}
}
