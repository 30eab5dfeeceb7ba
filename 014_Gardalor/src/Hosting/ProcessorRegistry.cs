using System;
using System.Collections.Generic;

/// <summary>
/// The request processor types the modules add, in the order they were added, each once.
/// </summary>
public class ProcessorRegistry
{
	private readonly List<Type> _processorTypes = new List<Type>();

	public IList<Type> ProcessorTypes
	{
		get { return _processorTypes; }
	}

	public void Register<TProcessor>() where TProcessor : class
	{
		if (!_processorTypes.Contains(typeof(TProcessor)))
			_processorTypes.Add(typeof(TProcessor));
	}
}
