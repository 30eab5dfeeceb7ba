/*
 * Registers two camera series under one manufacturer name. The static constructor fills the
 * GUID-to-name map and registers each model with the device type registry once per type load.
 * Initialize then registers each series with the host, taking its display name from that same map.
 */
using Gardalor;
using System;
using System.Collections.Generic;


public class ProxisCctvPlugin : IPlugin
{
	private const string ManufacturerName = "PROXISCCTV";
	private const string IpSeriesId = "A3CE5560-5C7E-4BC4-B5D1-F1AADF5DEC35";
	private const string PtSeriesId = "B1BCFC4B-00F7-4ACE-9E9B-ED8F299558F7";
	private static readonly Dictionary<Guid, string> ModelNames;

	static ProxisCctvPlugin()
	{
		ModelNames = new Dictionary<Guid, string>();
		ModelNames.Add(new Guid(IpSeriesId), "PX-IP series");
		ModelNames.Add(new Guid(PtSeriesId), "PX-PT series");
		// Both keys are parsed from the constants above, and Add throws if the two constants ever
		// parse to the same GUID.
		foreach (var a in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(a, ModelNames[a]);
		}
	}

	public Guid Id => new Guid("A734DF74-8D8F-45DA-95C6-C129C806EF78");
	public string Name => ManufacturerName;
	public string Description
	{ get { var a = string.Empty; return a; } }
	public void Initialize(IPluginHost host)
	{
		RegisterIpSeries(host); RegisterPtSeries(host);
	}
	/// <summary>
	/// The IP series is registered through EvcDnRegistration and the PT series through
	/// EvcPtRegistration.
	/// </summary>
	private static void RegisterIpSeries(IPluginHost b)
	{
		var a = new Guid(IpSeriesId);
		EvcDnRegistration.Register(b, a, ManufacturerName, ModelNames[a]);
	}
	private static void RegisterPtSeries(IPluginHost b)
	{
		var a = new Guid(PtSeriesId);
		EvcPtRegistration.Register(b, a, ManufacturerName, ModelNames[a]);
	}
}
