/*
 * Reads media chunks from an archive kept in several thinning layers, each identified by a key
 * with an Index and a start time reported by the drive. The constructor picks a layer for the play
 * position and opens a reader on it. Read pulls chunks from the current stream and checks each one
 * against the layer that should cover its time, which may reopen the stream elsewhere. A forward
 * read that returns nothing with an Error status moves to the next layer with a higher Index,
 * starting at the last read time. ReadRemaining then calls Read again for the frames still
 * missing. OpenStream replaces _reader and _stream together and closes the old pair first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;
using ReadParameters = ReadParams; // what a read asks for, under its built name
using StorageDescription = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name

internal class ThinningMediaStream : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IArchiveReaderSource
{
    private readonly IArchiveSource _archiveSource;
    private readonly StreamDescription _archiveInfo;
    private readonly bool _seekVideoIFrame;
    private DateTime _lastReadTime;
    private IMediaReader<StorageDescription> _reader;
    private IArchiveReaderSource _stream;

    public ThinningMediaStream(
        StreamDescription listData,
        IArchiveSource orchestrator,
        DateTime playPosition,
        SearchTypes searchType,
        bool seekVideoIFrameOnBosun = false)
    {
        _archiveInfo = listData;
        _archiveSource = orchestrator;
        _seekVideoIFrame = seekVideoIFrameOnBosun;
        _lastReadTime = playPosition;
        
        // Only layers with a known start time are listed, so the constructor fails when no layer
        // holds data yet.
        var archives = GetArchiveLayerEntries();
        var archiveDataToWork = SelectEntry(archives, playPosition);
        if (archiveDataToWork == null)
        {
            throw new ArchiveInternalException("No one archive thinning layers for reading");
        }

        OpenStream(
            archiveDataToWork.Segment, 
            playPosition, 
            searchType);
    }

    public void Dispose()
    {
        CloseStream();
    }

    public MediaChunkWithDependencies[] Read(
        ReadParameters readParams, 
        out MediaStreamStatuses status)
    {
        MediaChunkWithDependencies[] result = _stream.Read(readParams, out status);
        // Layer entries are fetched again on every call, so start times that the drive changed
        // between reads are taken into account.
        var storages = GetArchiveLayerEntries();
        var resultList = new List<MediaChunkWithDependencies>();
        MergeChunks(resultList, result, storages, readParams);

        // Only forward reads that come back empty with Error try another layer; if none has a
        // higher Index, the merged chunks are returned without topping up.
        if (readParams.ReadForvard && 
            IsNoData(result, status) && 
            TrySwitchToDeeperLayer(storages, readParams) == false)
        {
            return resultList.ToArray();
        }

        ReadRemaining(readParams, resultList, ref status);
        return resultList.ToArray();
    }

    private ArchiveLayerEntry SelectEntry(
        List<ArchiveLayerEntry> sourceList, 
        DateTime playPosition)
    {
        // Picks the lowest-Index layer that already has data at playPosition. Example: layer 0
        // starts at 10:00 and layer 1 at 08:00. For 09:00, layer 0 fails and layer 1 is returned.
        var workList = new List<ArchiveLayerEntry>(sourceList);
        workList.Sort((leftValue, rightValue) => 
            leftValue.Segment.Index
                .CompareTo(rightValue.Segment.Index));

        foreach (var record in workList)
        {
            if (record.Timestamp <= playPosition)
            {
                return record;
            }
        }

        // When no layer starts early enough, the earliest-starting layer wins, with ties going to
        // the lower Index. For 07:00 in the example above, that is layer 1. An empty list gives
        // null.
        var secondWorkList = new List<ArchiveLayerEntry>(sourceList);
        secondWorkList.Sort((leftValue, rightValue) =>
        {
            var result = leftValue.Timestamp
                .CompareTo(rightValue.Timestamp);
            if (result != 0)
            {
                return result;
            }

            return leftValue.Segment.Index
                .CompareTo(rightValue.Segment.Index);
        });
        return secondWorkList.FirstOrDefault();
    }

    private bool TrySwitchToDeeperLayer(
        List<ArchiveLayerEntry> sourceList,
        ReadParameters readParams)
    {
        var workList = new List<ArchiveLayerEntry>(sourceList);
        workList.Sort((leftValue, rightValue) => 
            leftValue.Segment.Index
                .CompareTo(rightValue.Segment.Index));

        // The list is sorted by Index, so this opens the smallest Index above the current
        // reader's. Example: reading layer 0 with layers 0, 1 and 2 present opens layer 1 at
        // _lastReadTime.
        foreach (var desc in workList)
        {
            var descLayerDeepness = _reader.Description.Index;
            var workDescLayerDeepness = desc.Segment.Index;
            if ((readParams.ReadForvard) && 
                (workDescLayerDeepness > descLayerDeepness))
            {
                OpenStream(
                    desc.Segment,
                    _lastReadTime,
                    SearchTypes.NextKeyFrameLocalFps);
                return true;
            }
        }

        return false;
    }

    private static bool IsNoData(
        MediaChunkWithDependencies[] dataList,
        MediaStreamStatuses status)
    {
        // An empty batch with any status other than Error is not treated as the end of the layer.
        return dataList.Length == 0 && status == MediaStreamStatuses.Error;
    }

    private void MergeChunks(
        List<MediaChunkWithDependencies> mergedList,
        MediaChunkWithDependencies[] dataList,
        List<ArchiveLayerEntry> storages,
        ReadParameters readParams)
    {
        // Each chunk is checked against the layer that should cover its start time; the first
        // rejected chunk reopens the stream in that layer at the chunk's time, and the rest of the batch is
        // dropped.
        foreach (var currentItem in dataList)
        {
            var readSpan = currentItem.Chunk.Key.DataFromSql.TimeStamp;
            // compareStorage is null only when storages is empty, and IsChunkAcceptable then
            // accepts the chunk.
            var compareStorage = SelectEntry(storages, readSpan);
            if (!IsChunkAcceptable(readParams, compareStorage))
            {
                OpenStream(
                    compareStorage.Segment,
                    readSpan,
                    SearchTypes.CurrentKeyFrame);
                return;
            }

            mergedList.Add(currentItem);
            // Keeps _lastReadTime at the newest accepted chunk; TrySwitchToDeeperLayer resumes
            // from there.
            UpdateLastReadTime(mergedList);
        }
    }

    private void OpenStream(
        StorageDescription storageDescription,
        DateTime playPosition,
        SearchTypes searchType)
    {
        // Closing first ensures the previous reader and stream are disposed before the fields are
        // overwritten.
        CloseStream();
        _reader = new ArchiveMediaReader(
            storageDescription,
            _archiveSource,
            _seekVideoIFrame);
        _stream = (IArchiveReaderSource)_reader.CreateStream(playPosition, searchType);
    }

    private bool IsChunkAcceptable(
        ReadParameters readParams,
        ArchiveLayerEntry compareStorage)
    {
        if (compareStorage == null)
        {
            return true;
        }

        var curLayerDeepness = _reader.Description.Index;
        var compareLayerDeepness = compareStorage.Segment.Index;
        // Forward reads accept every chunk. Backward reads reject a chunk only when the layer
        // covering it has a lower Index than the current one. Example: reading layer 2 backward, a
        // chunk whose covering layer is 1 reopens the stream in layer 1 at that chunk's time.
        return compareStorage.Segment.Equals(_reader.Description) ||
               curLayerDeepness < compareLayerDeepness ||
               readParams.ReadForvard;
    }

    private void ReadRemaining(
        ReadParameters readParams,
        List<MediaChunkWithDependencies> reads,
        ref MediaStreamStatuses status)
    {
        // Backward reads stop topping up after an Error; forward reads continue and may switch
        // layers.
        if ((status == MediaStreamStatuses.Error) && !readParams.ReadForvard)
        {
            return;
        }

        // Asks only for what is still missing. Example: FramesCount 10 with 4 gathered requests 6
        // more.
        if (readParams.FramesCount - reads.Count > 0)
        {
            // Only these four settings are carried over; any other ReadParams members take their
            // defaults in the follow-up read.
            var newParams = new ReadParameters
            {
                OnlyIFrames = readParams.OnlyIFrames,
                FramesCount = readParams.FramesCount - reads.Count,
                ReadForvard = readParams.ReadForvard,
                SkipTime = readParams.SkipTime
            };

            // The recursive call overwrites status through the out parameter, so the caller sees
            // the status of the last read.
            var read = Read(newParams, out status);
            reads.AddRange(read);
        }
    }

    /// <summary>
    /// Получить информацию из всех хранилищ
    /// </summary>
    private List<ArchiveLayerEntry> GetArchiveLayerEntries()
    {
        var result = new List<ArchiveLayerEntry>();

        // Keys for which the drive reports no start time are skipped, so a layer without data is
        // never selected.
        foreach (var archive in StorageDescription.GetKeysForArchive(_archiveInfo))
        {
            DateTime minIndexDate;
            if (TryGetMinIndexDate(archive, out minIndexDate))
            {
                result.Add(new ArchiveLayerEntry(archive, minIndexDate));
            }
        }
        return result;
    }

    private void CloseStream()
    {
        // A using block on a null field does not call Dispose, so this is harmless before the
        // first OpenStream.
        using (_stream)
        { }

        using (_reader)
        { }
    }

    private bool TryGetMinIndexDate(StorageDescription storageDescription, out DateTime date)
    {
        return _archiveSource.Drive.TryGetStartTime(storageDescription, out date);
    }

    private void UpdateLastReadTime(List<MediaChunkWithDependencies> list)
    {
        // MergeChunks calls this after each add, so the value ends at the timestamp of the last
        // accepted chunk.
        if (list != null && list.Any())
        {
            _lastReadTime = list.Last().Chunk.Key.DataFromSql.TimeStamp;
        }
    }
}
