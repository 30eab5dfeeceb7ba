using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A common configuration about to replace the current one (the current one is null when there is none yet); a
	/// subscriber sets CancelChange to keep the current one.
	/// </summary>
	public class CommonConfigChangingEventArgs : EventArgs
	{
		public CommonConfigChangingEventArgs(CommonConfig oldCommonConfig, CommonConfig newCommonConfig)
		{
			NewCommonConfig = newCommonConfig;
		}

		public CommonConfig NewCommonConfig { get; private set; }

		public bool CancelChange { get; set; }
	}
}
