using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sets this computer's clock to the configuration store's time (UTC), through the system's SetSystemTime.
/// </summary>
public class ServerTimeSetter : ISystemTimeSetter
{
	[StructLayout(LayoutKind.Sequential)]
	private struct SystemTime
	{
		public ushort Year;
		public ushort Month;
		public ushort DayOfWeek;
		public ushort Day;
		public ushort Hour;
		public ushort Minute;
		public ushort Second;
		public ushort Milliseconds;
	}

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern bool SetSystemTime(ref SystemTime time);

	public void SetUtcTime(DateTime utcTime)
	{
		InitializeDateOnStorage(utcTime);
	}

	public void InitializeDateOnStorage(DateTime utcDateTime)
	{
		var time = new SystemTime
		{
			Year = (ushort)utcDateTime.Year,
			Month = (ushort)utcDateTime.Month,
			DayOfWeek = (ushort)utcDateTime.DayOfWeek,
			Day = (ushort)utcDateTime.Day,
			Hour = (ushort)utcDateTime.Hour,
			Minute = (ushort)utcDateTime.Minute,
			Second = (ushort)utcDateTime.Second,
			Milliseconds = (ushort)utcDateTime.Millisecond
		};
		if (!SetSystemTime(ref time))
			throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
	}
}
