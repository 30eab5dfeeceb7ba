/*
 * Holds one set of job-object limits as plain public fields with no logic; being a struct, each
 * copy carries its own values.
 */
using System;
using System.Resources;
using Basic.IpDevices.Storage.ArchiveSource;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices;
using Basic.Parsing.ContentLevel;
using Basic.Data;
using Basic;
using Basic.Diagnostics;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Program;
using Gardalor.IpDevices.Audio;
using Basic.Audio;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.DataChannel;
using Basic.Exceptions;
using Basic.Utils;

namespace Basic
{
    /// <summary>
    /// Limits applied to a job object; the LimitFlags value determines which of the other limits
    /// take effect.
    /// </summary>
    public struct JobLimitsInfo
    {
        public long PerProcessUserTimeLimit;

        public long PerJobUserTimeLimit;

        public ChildProcessTracker.JOB_OBJECT_LIMIT LimitFlags;

        /// <summary>
        /// UIntPtr makes the working-set sizes pointer-sized, so they are 32 bits wide in a 32-bit
        /// process and 64 bits in a 64-bit one.
        /// </summary>
        public UIntPtr MinimumWorkingSetSize;

        public UIntPtr MaximumWorkingSetSize;

        public uint ActiveProcessLimit;

        /// <summary>
        /// Affinity is also pointer-sized, so it has room for one bit per processor up to that
        /// width.
        /// </summary>
        public UIntPtr Affinity;

        public uint PriorityClass;

        public uint SchedulingClass;
    }
}
