using System;
using System.Diagnostics;
using System.IO;
using Gardalor;

/// <summary>
/// The drive the operating system runs from, as the server adds it to the drives whose health it watches.
/// </summary>
public class DriveInfoSource
{
	/// <summary>The root of the system drive ("C:\" on Windows, "/" where the platform names no system folder).</summary>
	public string GetName()
	{
		var systemDirectory = Environment.SystemDirectory;
		return string.IsNullOrEmpty(systemDirectory) ? Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory) : Path.GetPathRoot(systemDirectory);
	}
}

/// <summary>
/// What the server resets on its first start (ServerHost.ResetStatusBuffer): the drives' health reader.
/// </summary>
public interface StatusBuffer
{
	void Reset();
}

/// <summary>
/// Reads the S.M.A.R.T. health of the disk a drive lies on with smartctl (from the server's folder, else from the
/// PATH): "smartctl -H" on the drive ("C:" on Windows, the device of the mount point elsewhere).
/// </summary>
public class DriveHardwareReader : StatusBuffer
{
	private const int SmartctlTimeoutMs = 15000;

	/// <summary>
	/// The drive's S.M.A.R.T. state; null when the drive is not there. IsDriveCorrect is null when smartctl could not
	/// tell (not installed, no access, no answer from the disk).
	/// </summary>
	public DriveHardwareSmartInfo Read(string driveName)
	{
		if (string.IsNullOrEmpty(driveName) || !Directory.Exists(driveName))
			return null;

		var info = new DriveHardwareSmartInfo { RelatedHardDiskPartitionsMounPoint = driveName };
		string output;
		if (!TryRunSmartctl("-H " + GetDevice(driveName), out output))
			return info;

		info.IsSMARTEnabled = output.IndexOf("SMART support is: Enabled", StringComparison.OrdinalIgnoreCase) >= 0
			|| output.IndexOf("SMART overall-health", StringComparison.OrdinalIgnoreCase) >= 0
			|| output.IndexOf("SMART Health Status", StringComparison.OrdinalIgnoreCase) >= 0;
		if (output.IndexOf("PASSED", StringComparison.Ordinal) >= 0 || output.IndexOf("SMART Health Status: OK", StringComparison.OrdinalIgnoreCase) >= 0)
			info.IsDriveCorrect = true;
		else if (output.IndexOf("FAILED", StringComparison.Ordinal) >= 0)
			info.IsDriveCorrect = false;
		return info;
	}

	/// <summary>Each read asks smartctl anew and keeps no answer, so there is nothing to clear.</summary>
	public void Reset()
	{
	}

	/// <summary>The device smartctl is given for a drive: "C:" for "C:\", the mounted device of a mount point.</summary>
	private static string GetDevice(string driveName)
	{
		var root = driveName.TrimEnd('\\', '/');
		if (root.Length == 2 && root[1] == ':')
			return root;
		var mountPoint = driveName.Length > 1 ? driveName.TrimEnd('/') : driveName;
		if (File.Exists("/proc/mounts"))
			foreach (var line in File.ReadAllLines("/proc/mounts"))
			{
				var parts = line.Split(' ');
				if (parts.Length > 1 && parts[1] == mountPoint && parts[0].StartsWith("/dev/", StringComparison.Ordinal))
					return parts[0];
			}
		return driveName;
	}

	private static bool TryRunSmartctl(string arguments, out string output)
	{
		output = null;
		var localSmartctl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smartctl.exe");
		var startInfo = new ProcessStartInfo(File.Exists(localSmartctl) ? localSmartctl : "smartctl", arguments)
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			CreateNoWindow = true
		};
		try
		{
			using (var process = Process.Start(startInfo))
			{
				output = process.StandardOutput.ReadToEnd();
				if (!process.WaitForExit(SmartctlTimeoutMs))
				{
					process.Kill();
					return false;
				}
				return !string.IsNullOrEmpty(output);
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogException(ex, "Не удалось прочитать S.M.A.R.T. диска");
			return false;
		}
	}
}
