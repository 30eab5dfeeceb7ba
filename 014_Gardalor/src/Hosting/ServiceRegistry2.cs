using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Binds service contracts to implementations and builds them on demand. One instance is made per
/// implementation type, so an implementation bound under several contracts is one shared object,
/// also when asked for by its own type. A class that is not bound is built the same way when it is
/// asked for; its constructor with the most parameters is used and each parameter is resolved.
/// </summary>
public class ServiceRegistry2 : IServiceLocator
{
	private readonly Dictionary<Type, List<Type>> _bindings = new Dictionary<Type, List<Type>>();
	private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
	private readonly HashSet<Type> _building = new HashSet<Type>();
	private readonly object _syncRoot = new object();

	public void Register<TContract, TImplementation>() where TImplementation : class, TContract
	{
		lock (_syncRoot)
			Bind(typeof(TContract), typeof(TImplementation));
	}

	public void RegisterInstance<TContract>(TContract instance)
	{
		if (instance == null)
			throw new ArgumentNullException("instance");
		lock (_syncRoot)
		{
			_instances[instance.GetType()] = instance;
			Bind(typeof(TContract), instance.GetType());
		}
	}

	public T Resolve<T>()
	{
		lock (_syncRoot)
			return (T)Resolve(typeof(T));
	}

	public T TryResolve<T>() where T : class
	{
		lock (_syncRoot)
			return IsKnown(typeof(T)) ? (T)Resolve(typeof(T)) : null;
	}

	public IEnumerable<T> ResolveAll<T>()
	{
		lock (_syncRoot)
		{
			List<Type> implementations;
			if (!_bindings.TryGetValue(typeof(T), out implementations))
				return new T[0];
			return implementations.Select(i => (T)GetInstance(i)).ToArray();
		}
	}

	private void Bind(Type contract, Type implementation)
	{
		List<Type> implementations;
		if (!_bindings.TryGetValue(contract, out implementations))
			_bindings[contract] = implementations = new List<Type>();
		implementations.Remove(implementation);
		implementations.Add(implementation);
	}

	private bool IsKnown(Type type)
	{
		return _bindings.ContainsKey(type) || _instances.ContainsKey(type) || _bindings.Values.Any(l => l.Contains(type));
	}

	private object Resolve(Type type)
	{
		List<Type> implementations;
		if (_bindings.TryGetValue(type, out implementations))
			return GetInstance(implementations[implementations.Count - 1]);
		if (type.IsInterface || type.IsAbstract)
			throw new InvalidOperationException("No service is registered for " + type.FullName);
		return GetInstance(type);
	}

	private object GetInstance(Type implementation)
	{
		object instance;
		if (_instances.TryGetValue(implementation, out instance))
			return instance;
		if (!_building.Add(implementation))
			throw new InvalidOperationException("Circular dependency while building " + implementation.FullName);
		try
		{
			var constructor = implementation.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
			if (constructor == null)
				throw new InvalidOperationException(implementation.FullName + " has no public constructor");
			var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
			instance = constructor.Invoke(arguments);
			_instances[implementation] = instance;
			return instance;
		}
		finally
		{
			_building.Remove(implementation);
		}
	}
}
