using System;
using System.Collections.Generic;

/// <summary>
/// The request processor types the modules add, in the order they were added, each once.
/// </summary>
public class ProcessorRegistry
{
	private readonly List<Type> _processorTypes = new List<Type>();
	private readonly Dictionary<Type, object> _handlers = new Dictionary<Type, object>();
	private readonly Dictionary<Type, Type> _replyTypes = new Dictionary<Type, Type>();

	private readonly List<string> _commandNames = new List<string>();

	public IList<Type> ProcessorTypes
	{
		get { return _processorTypes; }
	}

	public void Register<TProcessor>() where TProcessor : class
	{
		if (!_processorTypes.Contains(typeof(TProcessor)))
			_processorTypes.Add(typeof(TProcessor));
	}

	/// <summary>
	/// Registers a handler instance under its contract; a later handler of the same contract replaces it.
	/// </summary>
	public void RegisterHandler<THandler>(THandler handler) where THandler : class
	{
		if (handler == null)
			throw new ArgumentNullException("handler");
		_handlers[typeof(THandler)] = handler;
	}

	/// <summary>
	/// Pairs a request message type with the type of its reply.
	/// </summary>
	public void RegisterMessage<TRequest, TResponse>()
	{
		_replyTypes[typeof(TRequest)] = typeof(TResponse);
	}

	/// <summary>
	/// Adds the names of the commands a module answers (MessengerBotPlugin), each once.
	/// </summary>
	public void RegisterCommands(IEnumerable<string> commandNames)
	{
		foreach (var name in commandNames)
			if (!_commandNames.Contains(name))
				_commandNames.Add(name);
	}
}
