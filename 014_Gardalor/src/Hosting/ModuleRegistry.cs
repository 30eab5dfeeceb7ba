using System;
using System.Collections.Generic;

/// <summary>
/// Collects the modules of one run: a module is taken once, whichever module names it first, and
/// the modules it names come before it, so every module registers after the modules it needs.
/// </summary>
public class ModuleRegistry
{
	private readonly ExecutionContext _context;
	private readonly HashSet<Type> _known = new HashSet<Type>();
	private readonly List<RegistrationModule> _modules = new List<RegistrationModule>();

	public ModuleRegistry(ExecutionContext context)
	{
		_context = context;
	}

	public IList<RegistrationModule> Modules
	{
		get { return _modules; }
	}

	public void Register<TModule>() where TModule : RegistrationModule, new()
	{
		Add(new TModule());
	}

	internal void Add(RegistrationModule module)
	{
		if (!_known.Add(module.GetType()))
			return;
		module.RegisterModules(this, _context);
		_modules.Add(module);
	}
}
