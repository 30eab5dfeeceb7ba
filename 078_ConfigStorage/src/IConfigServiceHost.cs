using Gardalor;
using Gardalor.ConfigProviding;

internal interface IConfigServiceHost : IService
{
	ISingleServerConfigReader SingleServerConfigReader
	{
		get;
	}

	/// <summary>
	/// Must be called before SingleServerConfigReader is used.
	/// </summary>
	void Initialize(IConfigStorageService configStorageService, SingleServerConfigProvider singleServerConfigProvider);
}
