/*
 * Plugin entry point: Initialize stores a logger on the static Logger property and registers the
 * analysis client, the real-time visualiser and the report type with the host.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Gardalor;

[Guid("700B7D96-28CF-4D5D-9806-E15250599C90")]
internal sealed class ShelfFullnessClientPlugin : IPlugin
{
	private static IMcLogger _logger;

	public static IMcLogger Logger
	{
		get
		{
			return _logger;
		}

		private set
		{
			_logger = value;
		}
	}

	public Guid Id
	{
		get
		{
			return new Guid("700B7D96-28CF-4D5D-9806-E15250599C90");
		}
	}

	public string Name
	{
		get
		{
			return Localization.Strings.Plugins.ShelfFullness.PluginName;
		}
	}

	public string Author
	{
		get
		{
			return "WelroTor, LLC";
		}
	}

	public void Initialize(IPluginHost host)
	{
		Logger = host.GetLogManager().GetLogger("ShelfFullness");

		host.RegisterAnalystClient(typeof(ShelfVideoAnalysisClient));

		// This target Guid is the one on ShelfVideoAnalysisClient, so the visualiser is tied to
		// that analysis plugin.
		var targets = new List<Guid>()
		{
			Guid.Parse("4DB4D1D7-1F67-440F-9ED2-182C78184105")
		};

		host.RegisterRTVisualizer(typeof(ShelfFullnessVisualiser), targets);

		host.RegisterReport(typeof(ShelfFullness.Client.GUI.Report.ShelfReport));
	}
}
