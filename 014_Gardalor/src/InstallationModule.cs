/// <summary>
/// Registers the server components module as a child and binds IInstallationType to one prebuilt
/// holder set to the OldRapidServer installation type.
/// </summary>
public class InstallationModule 
    : ModuleBase
{
    public override void RegisterModules(IRegistrationBuilder builder, IResolveContext context)
    {
        builder.AddModule<ServerComponentsModule>();
    }
    
    public override void RegisterBindings(IBindingBuilder builder, IResolveContext context)
    {
        builder.BindInstance<IInstallationType>(new InstallationTypeHolder(Gardalor.Server.InstallationTypes.OldRapidServer)); 
    }
}
