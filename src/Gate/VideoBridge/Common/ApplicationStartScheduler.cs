/*
 * Runs a batch script to create a Task Scheduler task, but only while the shared settings flag
 * says no start is scheduled yet. If the script or its XML parameters file is missing, it logs an
 * error instead.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Gate.VideoBridge.Common
{
	public static class ApplicationStartScheduler
	{
		private const string UserStartTaskScriptName = "GateVideoBridgeUserStartTask.bat";
		private const string UserStartTaskParametersFileName = "GateVideoBridgeUserStartTask.xml";

		public static void ScheduleApplicationStart()
		{
			if (GateVideoBridgeSettings.Instance.IsApplicationStartScheduled)
			{
				return;
			}

			// Both names are relative paths, so both files are looked up in the process's current
			// directory.
			bool taskParametersResourcesExist = File.Exists(UserStartTaskScriptName)
				&& File.Exists(UserStartTaskParametersFileName);

			if (taskParametersResourcesExist)
			{
				Process.Start(UserStartTaskScriptName);
			}
			else
			{
                Log.Error(String.Format("Can not create a task for Task Scheduler. One of files {0} or {1} does not exist.",
				    UserStartTaskScriptName, UserStartTaskParametersFileName));
			}

			// The flag is set on both branches, so later calls return at the guard even when the
			// files were missing.
			GateVideoBridgeSettings.Instance.IsApplicationStartScheduled = true;
		}
	}
}
