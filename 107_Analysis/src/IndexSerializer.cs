using System;
using System.Collections.Generic;

/// <summary>
/// Turns stored index bytes (AbstractIndex.SerializeWithId: format id, then body) back into an index of
/// the type that wrote them. The index types are the ones registered (the indexator plug-ins register
/// theirs through the plug-in host); bytes of an unknown format give null.
/// </summary>
public sealed class IndexSerializer
{
	private const int GuidSize = 16;

	private static readonly IndexSerializer Instance = new IndexSerializer();

	private readonly Dictionary<Guid, Type> _indexTypes = new Dictionary<Guid, Type>();

	public static IndexSerializer GetInstance()
	{
		return Instance;
	}

	/// <summary>Makes an index type (an AbstractIndex with a parameterless constructor) readable by its format id.</summary>
	public void Register(Type indexType)
	{
		AbstractIndex sample = (AbstractIndex)Activator.CreateInstance(indexType);
		lock (_indexTypes)
			_indexTypes[sample.GetFormatId()] = indexType;
	}

	/// <summary>
	/// A new analysis scope of the indexator the plug-ins registered (the first of the server's indexator types, made as
	/// 014's ChannelAnalyser makes its indexators), to index a single frame (107's CrossCameraStartLinkFinder); null when
	/// no indexator is registered. The caller configures and disposes it.
	/// </summary>
	public Gardalor.Analysis.MotionAnalysisScope CreateAnalysisScope()
	{
		AnalysisInitializer.Initialize(false);
		foreach (Type type in PluginFactory.GetDeviceRegistry().IndexatorTypes)
			return (Gardalor.Analysis.MotionAnalysisScope)Activator.CreateInstance(type);
		return null;
	}

	public AbstractIndex Deserialize(byte[] data)
	{
		if (data == null || data.Length < GuidSize)
			return null;
		byte[] id = new byte[GuidSize];
		Array.Copy(data, id, GuidSize);
		Type indexType;
		lock (_indexTypes)
		{
			if (!_indexTypes.TryGetValue(new Guid(id), out indexType))
				return null;
		}
		byte[] body = new byte[data.Length - GuidSize];
		Array.Copy(data, GuidSize, body, 0, body.Length);
		AbstractIndex index = (AbstractIndex)Activator.CreateInstance(indexType);
		return index.DeserializeBody(body) ? index : null;
	}
}
