namespace Gardalor.Config
{
	/// <summary>
	/// Makes T the program's common configuration reader: every part asking for ICommonConfigReader gets T's one
	/// instance (the same object T is resolved as under its other contracts); the general parameters and the
	/// servers of the configuration are read through it.
	/// </summary>
	public class CommonConfigModule<T> : RegistrationModule where T : class, ICommonConfigReader
	{
		public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
		{
			registry.Register<ICommonConfigReader, T>();
			registry.Register<IGeneralConfigParamsReader, GeneralConfigParamsReader>();
			registry.Register<IMultiServerConfigReader, MultiServerConfigReader>();
		}
	}
}
