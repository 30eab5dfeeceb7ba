using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// One chain of a media description's files close in time, oldest first (StorageSequence keeps several, ordered by
/// their first file): its files, their days (DayGapCalculator: each file's span and the gaps between them, each gap
/// clipped to the allowed hole size) and its neighbours' lookups. Its one caller is StorageSequence;
/// the drives' availability it is given is kept, no caller says more of its use.
/// </summary>
internal class ChainCache
{
    private readonly IDriveAvailability _driveAvailability;
    private readonly List<FileAccessEvent> _files = new List<FileAccessEvent>();
    private readonly List<IntPtr> _handles = new List<IntPtr>();
    private DayGapCalculator _days;
    private readonly double _allowedGapDays;

    public readonly Guid Id = Guid.NewGuid();

    public ChainCache(IDriveAvailability driveAvailability, double allowedGapDays)
    {
        _driveAvailability = driveAvailability;
        _allowedGapDays = allowedGapDays;
        _days = new DayGapCalculator(new ReadOnlyCollection<IntPtr>(_handles), allowedGapDays);
    }

    public int Count
    {
        get { return _files.Count; }
    }

    public FileAccessEvent First
    {
        get { return _files.Count == 0 ? null : _files[0]; }
    }

    public FileAccessEvent Last
    {
        get { return _files.Count == 0 ? null : _files[_files.Count - 1]; }
    }

    public IEnumerable<FileAccessEvent> EnumerateForward
    {
        get { return _files.ToArray(); }
    }

    public IEnumerable<FileAccessEvent> EnumerateReverse
    {
        get
        {
            var files = _files.ToArray();
            Array.Reverse(files);
            return files;
        }
    }

    private static DateTime StartOf(FileAccessEvent file)
    {
        return file.Record.GetVersion().Created.Time;
    }

    /// <summary>
    /// Adds the file in time order. The day total grows by the file after the last one; a file that lands between
    /// others has the total counted again over the chain.
    /// </summary>
    public void AttachFile(FileAccessEvent file)
    {
        var index = _files.Count;
        while (index > 0 && StartOf(_files[index - 1]) > StartOf(file))
            index--;
        if (index == _files.Count)
        {
            _days.AddItem(file);
            _files.Add(file);
            _handles.Add(file.Pointer);
            return;
        }
        _files.Insert(index, file);
        _handles.Insert(index, file.Pointer);
        Recount();
    }

    /// <summary>
    /// Takes the file out of the chain (StorageSequence's removal; the name is its caller's).
    /// </summary>
    public void AddFile(FileAccessEvent file)
    {
        var index = _handles.IndexOf(file.Pointer);
        if (index == -1)
            return;
        _days.RemoveItem(file);
        _files.RemoveAt(index);
        _handles.RemoveAt(index);
    }

    private void Recount()
    {
        _handles.Clear();
        _days = new DayGapCalculator(new ReadOnlyCollection<IntPtr>(_handles), _allowedGapDays);
        foreach (var file in _files)
        {
            _days.AddItem(file);
            _handles.Add(file.Pointer);
        }
    }

    /// <summary>The chain's days: its files' spans and the gaps between them.</summary>
    public double TotalCost()
    {
        return _days.ComputeTotal();
    }

    /// <summary>The next file after this one in the chain, null after its last.</summary>
    public FileAccessEvent GetParent(FileAccessEvent file)
    {
        var index = _handles.IndexOf(file.Pointer);
        return index == -1 || index == _files.Count - 1 ? null : _files[index + 1];
    }

    /// <summary>The file before this one in the chain, null before its first.</summary>
    public FileAccessEvent GetNextSibling(FileAccessEvent file)
    {
        var index = _handles.IndexOf(file.Pointer);
        return index <= 0 ? null : _files[index - 1];
    }

    public bool HasFile(FileAccessEvent file)
    {
        return _handles.Contains(file.Pointer);
    }

    /// <summary>The start of the chain's oldest file on the drive; false when none of its files is there.</summary>
    public bool TryGetFileTime(Guid driveId, out DateTime time)
    {
        foreach (var file in _files)
        {
            if (file.Record.GetVersion().VolumeId == driveId)
            {
                time = StartOf(file);
                return true;
            }
        }
        time = DateTime.MaxValue;
        return false;
    }
}
