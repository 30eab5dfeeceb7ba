/// <summary>
/// Maps REST paths for the external-system-data-synchronization resource to per-synchronization
/// status resources, and registers the sync services with the container. The resolver takes up to
/// two path segments after /api/. It accepts a path only when the first segment equals that name
/// and the second parses as a Guid. It then returns a SynchronizationStatusResource whose Get looks
/// up the status by that id on each request.
/// </summary>
internal class SynchronizationRestResourcesResolver : global::Gardalor.IService, global::Gardalor.Rest.IRestResourcesResolver
{
	public bool TryResolveResourceByResourcePath(string restResourcePath, out global::Gardalor.Rest.RestResource restResource)
	{
		restResource = default;
		// The pattern is not anchored, so it matches the first /api/ segment anywhere in the path.
		// With no match, both group values are empty and the check below returns false.
		var match = ResourcePathRegex.Match(restResourcePath);

		var firstLevelResourceName = match.Groups["firstLevelResourceName"].Value;
		var secondLevelResourceName = match.Groups["secondLevelResourceName"].Value;

		// For example, /api/external-system-data-synchronization/<guid> yields that name and the
		// Guid text, while /api/other/x is declined here.
		if (firstLevelResourceName != "external-system-data-synchronization")
		{
			return false;
		}

		return TryResolveSynchronizationResource(secondLevelResourceName, out restResource);
	}

	private bool TryResolveSynchronizationResource(string resourceName, out global::Gardalor.Rest.RestResource restResource)
	{
		restResource = default;

		// A path with no second segment, or one that is not a Guid, is declined rather than
		// resolved.
		if (string.IsNullOrEmpty(resourceName))
		{
			return false;
		}

		if (!global::System.Guid.TryParse(resourceName, out var id))
		{
			return false;
		}

		restResource = new SynchronizationStatusResource(_synchronizationStatusProvider, id);
		return true;
	}

	private readonly ISynchronizationStatusProvider _synchronizationStatusProvider;

	public SynchronizationRestResourcesResolver(ISynchronizationStatusProvider synchronizationStatusProvider)
	{
		_synchronizationStatusProvider = synchronizationStatusProvider;
	}

	private static readonly global::System.Text.RegularExpressions.Regex ResourcePathRegex = new global::System.Text.RegularExpressions.Regex(@"\/api\/(?<firstLevelResourceName>[\w_-]+)(\/(?<secondLevelResourceName>[\w_-]+))?", global::System.Text.RegularExpressions.RegexOptions.IgnoreCase);
}

internal class SynchronizationStatusResource : global::Gardalor.Rest.RestResource
{
	public SynchronizationStatusResource(ISynchronizationStatusProvider synchronizationStatusProvider, global::System.Guid synchronizationId)
	{
		_synchronizationStatusProvider = synchronizationStatusProvider;
		_synchronizationId = synchronizationId;
	}

	public override object Get()
	{
		var synchronizationStatus = _synchronizationStatusProvider.GetSynchronizationStatus(_synchronizationId);

		if (synchronizationStatus == null)
		{
			// A null status means no synchronization with this id is known, and the client
			// receives it as not found.
			throw new global::Gardalor.Rest.Exceptions.RestNotFoundException($"The synchronization with id \"{_synchronizationId}\" doesn't exist");
		}

		return synchronizationStatus;
	}

	private readonly global::System.Guid _synchronizationId;
	private readonly ISynchronizationStatusProvider _synchronizationStatusProvider;
}

internal class DependencyRegistrationVisitor : RegistrationModule
{
	public override void RegisterModules(ModuleRegistry module, ExecutionContext context)
	{
	}

	public override void RegisterServices(ServiceRegistry2 bindings, ExecutionContext context)
	{
		// Two classes each back two interfaces: SyncStatusStore serves status reading and writing,
		// and ExternalSystemRegistry serves settings registration and factory lookup.
		bindings.Register<IExternalSystemSynchronizer, ExternalSystemSynchronizer>();
		bindings.Register<ISynchronizationStatusProvider, SyncStatusStore>();
		bindings.Register<ISyncStatusWriter, SyncStatusStore>();
		bindings.Register<ISynchronizationSettingsRegistry, ExternalSystemRegistry>();
		bindings.Register<IExternalSystemStorage, ExternalSystemRegistry>();
		VisitResolvers(bindings);
	}

	private void VisitResolvers(ServiceRegistry2 resolvers)
	{
		resolvers.Register<global::Gardalor.Rest.IRestResourcesResolver, SynchronizationRestResourcesResolver>();
	}
}
