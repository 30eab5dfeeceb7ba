/*
 * Holds job limits, transfer statistics, and peak and current memory figures for a process and its
 * job. The memory figures are UIntPtr, so their width follows the process bitness. The nested
 * TransferStatistics is a struct, so copying this struct copies those counters too.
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
    public struct ProcessResourceInfo
    {
        public JobLimitsInfo JobLimits;

        public TransferStatistics IoStatistics;

        public UIntPtr PeakProcessMemory;

        public UIntPtr PeakJobMemory;

        public UIntPtr CurrentProcessMemory;

        public UIntPtr CurrentJobMemory;
    }
}
