using System.Collections.Generic;

namespace Gardalor.Rest
{
	/// <summary>
	/// The REST resources' resolvers the server's modules registered, in the order they were registered.
	/// </summary>
	public class RestResourceContext
	{
		private readonly IServiceLocator _services;

		public RestResourceContext(IServiceLocator services)
		{
			_services = services;
		}

		public IEnumerable<IRestResourcesResolver> GetResolvers()
		{
			return _services.ResolveAll<IRestResourcesResolver>();
		}
	}
}
