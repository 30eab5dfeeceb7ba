/// <summary>
/// Sets up a single-server configuration in two passes: RegisterModules adds a fixed list of module
/// types to the module registry, and RegisterServices binds service types, including one config
/// modifier instance exposed through three interfaces.
/// </summary>
public class SingleServerConfigModule : RegistrationModule
{
	public override void RegisterModules(ModuleRegistry builder, ExecutionContext context)
	{
		builder.Register<AppBootstrapper>();
	    builder.Register<CacheModule>();
		builder.Register<LoggingModule>();
		builder.Register<ChannelModule>();
		builder.Register<FrameModule>();
		builder.Register<ArchiveModule>();
		builder.Register<ConnectionModule>();
		builder.Register<SecurityModule>();
		builder.Register<LicensingModule>();
		builder.Register<DiagnosticsModule>();
		builder.Register<Gardalor.ConfigStorageModule>();
		builder.Register<UpdateModule>();
		builder.Register<DependencyRegistrationVisitor>();
		builder.Register<Gardalor.Config.CommonConfigModule<CommonConfigService>>();
		builder.Register<MessengerBotPlugin>();
	}

	public override void RegisterServices(ServiceRegistry2 builder, ExecutionContext context)
	{
		builder.Register<ServiceContract, ServiceImplementation>();
		builder.Register<IAvailabilityStatus, ServerStatusService>();

		// One modifier object is created here and registered under the writer, reader and
		// settings-cache interfaces, so all three resolve to the same instance and share its
		// state.
		var i = CreateSingleServerModifier(true);
		builder.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigWriter>(i);
		builder.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(i);
		builder.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(i);
	}

	/// <summary>
	/// Builds a new modifier on each call, passing the flag straight to its constructor.
	/// </summary>
	internal static Gardalor.ConfigProviding.SingleServerConfigModifier CreateSingleServerModifier(bool b) => new Gardalor.ConfigProviding.SingleServerConfigModifier(b);
}
