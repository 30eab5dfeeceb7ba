/*
 * Read-only queries over archive configuration and state: feature flags, local path, names, count
 * limits, start date, byte totals, server name, and lock and read-only status.
 */
using System;
using System.Collections.Generic;

public interface IArchiveSettings
{
    bool IsRunning();
    /// <summary>
    /// Each flag query takes an index that defaults to 0, so callers may omit it and get index 0.
    /// </summary>
    bool IsTrackingEnabled(int index = 0);
    bool IsRecordingEnabled(int index = 0);
    bool IsPlaybackEnabled(int index = 0);
    bool IsBackupEnabled(int index = 0);
    bool IsCompressionEnabled(int index = 0);
    string GetLocalPath();
    List<string> GetNames();
    int GetMaxCount();
    int GetMinCount();
    DateTime GetStartDate();
    long GetTotalBytes();
    string GetServerName();
    long GetUsedBytes();
    bool IsLocked();
    bool IsReadOnly();
}
