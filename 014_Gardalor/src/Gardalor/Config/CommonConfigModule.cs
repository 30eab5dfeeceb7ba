namespace Gardalor.Config
{
	/// <summary>
	/// Makes T the program's common configuration reader: every part asking for ICommonConfigReader gets T's one
	/// instance (the same object T is resolved as under its other contracts).
	/// </summary>
	public class CommonConfigModule<T> : RegistrationModule where T : class, ICommonConfigReader
	{
		public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
		{
			registry.Register<ICommonConfigReader, T>();
		}
	}
}
