using Gardalor;
using Gardalor.ConfigProviding;

namespace RalraNo
{
    // ReSharper disable once ClassNeverInstantiated.Global

    internal class RalraNoModule : ModuleBase
    {
        /// <summary>
        /// CommonModule is registered as a submodule so its services are available to this module.
        /// </summary>
        public override void RegisterSubModules(IModuleRegistrator moduleRegistrator,
            IApplicationEnvironment environment)
        {
          moduleRegistrator.RegisterSubModule<CommonModule>();
        }

        public override void RegisterServices(IServiceRegistrator serviceRegistrator,
            IApplicationEnvironment environment)
        {
            // One config reader instance is shared by everyone who resolves
            // ISingleServerConfigReader, including the constructor's port lookups.
            var reader = new SingleServerConfigReader();
            serviceRegistrator.Register<ISingleServerConfigReader>(reader);
        }
    }
}
