/// <summary>What the host hands a module while loading it.</summary>
public interface IModuleLoadContext
{
}

/// <summary>The scope a module's registrations are made in.</summary>
public interface IRegistrationScope
{
}

/// <summary>The module being loaded or unloaded.</summary>
public partial class ModuleContext
{
}

/// <summary>What the host hands a module while unloading it.</summary>
public class UnloadContext
{
}

/// <summary>The services a configuration step is prepared with.</summary>
public class ServiceContext
{
}

/// <summary>The scope a configuration step runs in.</summary>
public class ExecutionScope
{
}
