using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor.Config;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using Gardalor.PlatformDependent.SystemDeviceInfo.Exceptions;
using Microsoft.Win32;

namespace Gardalor.PlatformDependent.PerfomanceCounters.Exceptions
{
	/// <summary>The machine's memory figures could not be read.</summary>
	public class MemoryStatusReadException : Exception
	{
		public MemoryStatusReadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

namespace Gardalor.PlatformDependent.SystemDeviceInfo.Exceptions
{
	/// <summary>The machine's processor figures could not be read.</summary>
	public class CpuInfoException : Exception
	{
		public CpuInfoException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

/// <summary>
/// The platform services' measuring side as the server's info filler asks for it: the machine's memory and the
/// server process's load (PerformanceMonitor), and the machine's devices.
/// </summary>
public partial class DaemonConnectionInfo
{
	public PerformanceCounterProvider GetPerformanceCounterProvider()
	{
		return new PerformanceCounterProvider(GetPerformanceMonitor());
	}

	public PhysicalDeviceInfoProvider GetPhysicalDeviceInfoProvider()
	{
		return new PhysicalDeviceInfoProvider();
	}
}

public class PerformanceCounterProvider
{
	private readonly PerformanceMonitor _performanceMonitor;

	public PerformanceCounterProvider(PerformanceMonitor performanceMonitor)
	{
		_performanceMonitor = performanceMonitor;
	}

	public MemoryInfoProvider GetMemoryInfoProvider()
	{
		return new MemoryInfoProvider(_performanceMonitor);
	}
}

/// <summary>
/// The machine's physical memory and the server process's load (its processor share, memory and threads).
/// </summary>
public class MemoryInfoProvider
{
	private readonly PerformanceMonitor _performanceMonitor;

	public MemoryInfoProvider(PerformanceMonitor performanceMonitor)
	{
		_performanceMonitor = performanceMonitor;
	}

	/// <summary>
	/// The machine's physical memory: from the system on Windows, from /proc/meminfo elsewhere; throws
	/// MemoryStatusReadException when neither can be read.
	/// </summary>
	public PhysicalMemoryStatus GetMemoryStatus()
	{
		try
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				var status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
				if (!GlobalMemoryStatusEx(ref status))
					throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
				return new PhysicalMemoryStatus(status.ullTotalPhys);
			}
			// "MemTotal:       16318480 kB"
			var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:", StringComparison.Ordinal));
			var kilobytes = ulong.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture);
			return new PhysicalMemoryStatus(kilobytes * 1024);
		}
		catch (Exception ex)
		{
			throw new MemoryStatusReadException("The machine's memory status could not be read", ex);
		}
	}

	public PerformanceSample GetProcessSample()
	{
		return _performanceMonitor.GetSample();
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct MemoryStatusEx
	{
		public uint dwLength;
		public uint dwMemoryLoad;
		public ulong ullTotalPhys;
		public ulong ullAvailPhys;
		public ulong ullTotalPageFile;
		public ulong ullAvailPageFile;
		public ulong ullTotalVirtual;
		public ulong ullAvailVirtual;
		public ulong ullAvailExtendedVirtual;
	}

	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
}

public class PhysicalMemoryStatus
{
	public PhysicalMemoryStatus(ulong totalPhiysicalMemory)
	{
		TotalPhiysicalMemory = totalPhiysicalMemory;
	}

	/// <summary>The machine's physical memory, in bytes.</summary>
	public ulong TotalPhiysicalMemory { get; private set; }
}

/// <summary>The server process's load as the server info gives it.</summary>
public static class PerformanceInfoConverter
{
	public static PerformanceServerInfo GetPerformServerInfo(MemoryInfoProvider memoryInfoProvider)
	{
		return PerformanceMapper.ToPerformanceServerInfo(memoryInfoProvider.GetProcessSample());
	}
}

public class PhysicalDeviceInfoProvider
{
	public CpuInfoProvider GetCpuInfoProvider()
	{
		return new CpuInfoProvider();
	}
}

public class CpuInfoProvider
{
	/// <summary>
	/// The processor's clock rate in MHz: the system's figure for the first processor on Windows, from
	/// /proc/cpuinfo elsewhere; throws CpuInfoException when neither can be read.
	/// </summary>
	public int GetCpuClockRate()
	{
		try
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
					return Convert.ToInt32(key.GetValue("~MHz"), CultureInfo.InvariantCulture);
			}
			// "cpu MHz		: 2400.000"
			var line = File.ReadLines("/proc/cpuinfo").First(l => l.StartsWith("cpu MHz", StringComparison.Ordinal));
			return (int)Math.Round(double.Parse(line.Substring(line.IndexOf(':') + 1).Trim(), CultureInfo.InvariantCulture));
		}
		catch (Exception ex)
		{
			throw new CpuInfoException("The processor's clock rate could not be read", ex);
		}
	}
}

/// <summary>
/// The client update package the server hands to clients, as the server updater registers it (the client's
/// version under the client update key of the 32-bit local machine registry).
/// </summary>
public static class UpdateInfoProvider
{
	private const string ClientUpdateKeyPath = @"SOFTWARE\Brirarel\BrirarelClientUpdate";
	private const string ClientUpdateVersionValueName = "Version";

	/// <summary>The registered client update version; empty when no package is registered.</summary>
	public static string GetClientUpdateVersion()
	{
		using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
		using (var key = hklm.OpenSubKey(ClientUpdateKeyPath))
			return key?.GetValue(ClientUpdateVersionValueName) as string ?? string.Empty;
	}
}

/// <summary>The server's archive drives as the server info carries them: a copy made by serialization.</summary>
public static class LogicDrivesBuilder
{
	public static List<ArchiveDriveSettings> Serialize(List<ArchiveDriveSettings> archiveDrives)
	{
		return archiveDrives.DeepClone();
	}
}
