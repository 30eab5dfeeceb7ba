using System;
using System.Runtime.InteropServices;

namespace Common.Windows
{
    /// <summary>The kernel32 calls the platform services make.</summary>
    internal static class KernelNative
    {
        /// <summary>Sets the system clock to a UTC time; false when it could not (e.g. without the system-time privilege).</summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetSystemTime(ref TimeValue systemTime);
    }

    /// <summary>A time as the kernel's SYSTEMTIME holds it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TimeValue
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;

        public static TimeValue FromDateTime(DateTime dateTime)
        {
            return new TimeValue
            {
                Year = (ushort)dateTime.Year,
                Month = (ushort)dateTime.Month,
                DayOfWeek = (ushort)dateTime.DayOfWeek,
                Day = (ushort)dateTime.Day,
                Hour = (ushort)dateTime.Hour,
                Minute = (ushort)dateTime.Minute,
                Second = (ushort)dateTime.Second,
                Milliseconds = (ushort)dateTime.Millisecond
            };
        }
    }
}
