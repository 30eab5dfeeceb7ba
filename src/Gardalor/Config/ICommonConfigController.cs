using System;

namespace Gardalor.Config
{
	/// <summary>
	/// Holds the common configuration this server works with and takes a new one: subscribers to CommonConfigChanging
	/// see the old and the new configuration first and may cancel the change; a change made elsewhere is taken in by
	/// OnConfigChanged (or OnConfigChangedCritical when it cannot wait); SynchronizedBlock runs an action under the
	/// holder's own lock.
	/// </summary>
	public interface ICommonConfigController : ICommonConfigReader
	{
		event Action<CommonConfigChangingEventArgs> CommonConfigChanging;

		/// <summary>Raised when a new configuration has been taken in.</summary>
		event Action ConfigOnServerChanged;

		/// <summary>Raised when a new configuration has been taken in that the server must restart for.</summary>
		event Action ConfigOnServerChangedCritical;

		bool ConfigExists { get; }

		void SetCommonConfig(CommonConfig commonConfig);

		void OnConfigChangedCritical();

		void OnConfigChanged();

		void ResetChangedConfigState();

		void SynchronizedBlock(Action action);
	}
}
