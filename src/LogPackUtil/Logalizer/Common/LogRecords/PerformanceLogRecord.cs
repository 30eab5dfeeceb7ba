/*
 * Log record holding one sample of process CPU, memory, thread and network figures. Values come
 * from constructors or, column by column, from SetFileldValueByName using log header names.
 * TryGetValue exposes five of them to plotting through the performance PlotType members.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class PerformanceLogRecord : LogRecord
    {
        public float TotalProcUsed { get; private set; }

        public float PrivateProcUsed { get; private set; }

        public int PrivateMemoryUsed { get; private set; }

        public int GcMemoryUsed { get; private set; }

        public int ThreadCount { get; private set; }

        public float Network { get; private set; }

        public int VirtualMemoryUsed { get; private set; }

        public int WorkSet { get; private set; }

        /// <summary>
        /// Produces a Performance record with every metric at zero and the base class's default
        /// time.
        /// </summary>
        public PerformanceLogRecord()
            : base(LogType.Performance)
        {
            TotalProcUsed = 0;
            PrivateProcUsed = 0;
            PrivateMemoryUsed = 0;
            GcMemoryUsed = 0;
            ThreadCount = 0;
            Network = 0;
            VirtualMemoryUsed = 0;
            WorkSet = 0;
        }

        /// <summary>
        /// Network, VirtualMemoryUsed and WorkSet are not assigned here, so they keep their default
        /// of 0.
        /// </summary>
        public PerformanceLogRecord(DateTime dateTimeLocal, float totalProcUsed, float privateProcUsed, int privateMemoryUsed, int gcMemoryUsed, int threadCount)
            : base(LogType.Performance, dateTimeLocal)
        {
            TotalProcUsed = totalProcUsed;
            PrivateProcUsed = privateProcUsed;
            PrivateMemoryUsed = privateMemoryUsed;
            GcMemoryUsed = gcMemoryUsed;
            ThreadCount = threadCount;
        }

        /// <summary>
        /// Runs the six-argument constructor first, then fills the three extra metrics.
        /// </summary>
        public PerformanceLogRecord(DateTime dateTimeLocal, float totalProcUsed, float privateProcUsed, int privateMemoryUsed, int gcMemoryUsed, int threadCount, float network, int virtualMemoryUsed, int workSet) : 
            this(dateTimeLocal, totalProcUsed, privateProcUsed, privateMemoryUsed, gcMemoryUsed, threadCount)
        {
            Network = network;
            VirtualMemoryUsed = virtualMemoryUsed;
            WorkSet = workSet;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and aliases share a case, e.g. "Thrds" and
        /// "Threads" both set ThreadCount. Unknown names are silently ignored. The value must be
        /// boxed as exactly the target type, because the casts unbox: a boxed double for "CPU,%"
        /// throws InvalidCastException, while a boxed int 512 for "Prv,Mb" sets PrivateMemoryUsed
        /// to 512.
        /// </summary>
        public void SetFileldValueByName(string recordFieldName, object value)
        {
            switch (recordFieldName)
            {
                case "Date/Time":
                case "DateTime":
                {
                    RecordTimeLocal = (DateTime) value;
                    break;
                }
                case "CPU,%":
                case "Proc,%":
                {
                    PrivateProcUsed = (float) value;
                    break;
                }
                case "Total,%":
                case "Total_CPU,%":
                    {
                        TotalProcUsed = (float) value;
                        break;
                    }
                case "Ntw,%":
                {
                    Network = (float) value;
                    break;
                }
                case "Prv,Mb":
                {
                    PrivateMemoryUsed = (int) value;
                    break;
                }
                case "Vrt,Mb":
                {
                    VirtualMemoryUsed = (int) value;
                    break;
                }
                case "WrkSet,Mb":
                {
                    WorkSet = (int) value;
                    break;
                }
                case "GC,Mb":
                {
                    GcMemoryUsed = (int) value;
                    break;
                }
                case "Thrds":
                case "Threads":
                {
                    ThreadCount = (int) value;
                    break;
                }
            }
        }

        /// <summary>
        /// Float and int fields are widened to double. Network, VirtualMemoryUsed and WorkSet have
        /// no PlotType member, so they are never returned here, and every non-performance type
        /// gives 0 and false.
        /// </summary>
        public override bool TryGetValue(PlotType type, out double value)
        {
            switch (type)
            {
                case PlotType.GcMemoryUsed:
                {
                    value = GcMemoryUsed;
                    return true;
                }
                case PlotType.TotalProcUsed:
                {
                    value = TotalProcUsed;
                    return true;
                }
                case PlotType.PrivateProcUsed:
                    {
                        value = PrivateProcUsed;
                        return true;
                    }
                case PlotType.PrivateMemoryUsed:
                {
                    value = PrivateMemoryUsed;
                    return true;
                }
                case PlotType.ThreadsCount:
                {
                    value = ThreadCount;
                    return true;
                }
                default:
                {
                    value = default(double);
                    return false;
                }
            }
        }
    }
}
