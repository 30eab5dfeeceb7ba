using System;
using Gardalor;

/// <summary>
/// The index types a plug-in brings, registered through its host: stored index bytes of that format are read back
/// as that type (IndexSerializer).
/// </summary>
public static class PluginHostIndexExtensions
{
	public static void RegisterIndex(this IPluginHost host, Type indexType)
	{
		IndexSerializer.GetInstance().Register(indexType);
	}
}
