/*
 * Registers the configuration module's parts with the host. RegisterComponents adds twelve
 * component types to the component registry. RegisterServices adds two key/value mappings and
 * builds one SingleServerConfigModifier through CreateConfigModifier(true).
 */
using Gardalor.Config;
using Gardalor.ConfigProviding;

public class ConfigurationModule : ModuleBase
{
	public override void RegisterComponents(ComponentRegistry registry, ModuleContext context)
	{
		registry.Register<ConfigProvider>();
		registry.Register<ConfigValidator>();
		registry.Register<ConfigCache>();
		registry.Register<ConfigMapper>();
		registry.Register<ConfigNotifier>();
		registry.Register<ConfigMigrator>();
		registry.Register<ConfigLoader>();
		registry.Register<ConfigParser>();
		registry.Register<ConfigSerializer>();
		registry.Register<Gardalor.ConfigStorageModule>();
		registry.Register<ConfigDefaults>();
		registry.Register<Gardalor.Config.CommonConfigModule>();
	}
	public override void RegisterServices(ServiceRegistry registry, ModuleContext context)
	{
		registry.RegisterMapping<ConfigKey, ConfigValue>();
		registry.RegisterMapping<SettingKey, SettingValue>();
		// This one modifier instance is registered below as both the writer and the reader
		// interface, so writes and reads share the same object.
		Gardalor.ConfigProviding.SingleServerConfigModifier modifier = CreateConfigModifier(true);
		registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigWriter>(modifier);
		registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(modifier);
	}
	public ConfigurationModule()
	{
	}
	/// <summary>
	/// Passes the flag unchanged to the SingleServerConfigModifier constructor and returns a new
	/// instance on each call.
	/// </summary>
	internal static Gardalor.ConfigProviding.SingleServerConfigModifier CreateConfigModifier(bool value)
	{
		return new Gardalor.ConfigProviding.SingleServerConfigModifier(value);
	}
}
