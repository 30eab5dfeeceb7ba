/*
 * Presents one archived media stream as a single reader over all its thinning layers.
 * GetKeysForArchive supplies one key per layer, and each search method opens an ArchiveMediaReader
 * for every key in turn and concatenates the results. Fragments are merged within each layer,
 * while date intervals are merged once across all layers together. Streams are built directly as a
 * ThinningMediaStream over the same description and source.
 */
using System;

using System.Collections.Generic;

using Gardalor.Archiving;
using Gardalor.NewArchive;
using MediaStreamKey = ArchiveMediaKey; // the stream read (its description), under its built name
using MediaDescription = ArchiveMediaDescriptionKey; // one thinning layer of it, under its built name


internal class CompositeMediaReader : 
Gardalor.NewArchive.IMediaReader<MediaStreamKey>
{
    private readonly MediaStreamKey _description;
    private readonly IArchiveSource _source;
    /// <summary>
    /// Passed unchanged to every layer reader and stream this class creates.
    /// </summary>
    private readonly bool _fsctlUsed;

    /// <summary>
    /// Holds nothing to release; layer readers are created and disposed within each search call.
    /// </summary>
    public void Dispose()
    {

    }

    public MediaStreamKey Description
    {
        get 
        { 
            return _description; 
        }
    }

    public MediaStream CreateStream(
      DateTime searchTimeUtc,
      SearchTypes searchType)
    {
        // If building the stream throws ArchiveInternalException, an EmptyMediaStream is returned
        // in place of the error.
        try
        {
            return new ThinningMediaStream(
                _description,
                _source,
                searchTimeUtc,
                searchType,
                _fsctlUsed);
        }
        catch (ArchiveInternalException)
        {
            return new EmptyMediaStream();
        }
    }

    public List<RecordFragment> FindFragments(
      DateTime fromTimeUtc,
      DateTime toTimeUtc)
    {
        List<RecordFragment> fragments = new List<RecordFragment>();
        foreach (var reader in EnumerateReaders())
        {
            var found = reader.FindFragments(
              fromTimeUtc, toTimeUtc);
            // Merging is done per layer before the results are appended, so fragments from
            // different layers are never merged with each other.
            var intervalSec = 
              GetMergeIntervalSec(reader.Description);

            var merged =
              FragmentMerger.MergeFragments(
                found, 
                intervalSec);

            fragments.AddRange(merged);
        }
        return fragments;
    }

    public List<RecordFragment>
                   FindFragmentsRude(
                   DateTime queryTimeUtc)
    {
        List<RecordFragment> fragments = new List<RecordFragment>();
        foreach (var reader in EnumerateReaders())
        {
            var found = reader.
              FindFragmentsRude(queryTimeUtc);

            var intervalSec =
              GetMergeIntervalSec(reader.Description);

            var merged =
              FragmentMerger.MergeFragments(
                found,
                intervalSec);

            fragments.AddRange(merged);
        }
        return fragments;
    }

    public List<ArchiveDateTimeInterval>
             FindArchiveDateTimeIntervals(
             DateTime fromtTimeUtc,
             DateTime toTimeUtc)
    {
        List<ArchiveDateTimeInterval> intervals = 
          new List<ArchiveDateTimeInterval>();
        foreach (var reader in EnumerateReaders())
        {
            var found = 
              reader.FindArchiveDateTimeIntervals(
              fromtTimeUtc, toTimeUtc);
            
            intervals.AddRange(found);
        }
        // Unlike the fragment searches, same-day merging runs on the combined intervals of every
        // layer.
        intervals =
          FragmentMerger.MergeSameDayIntervals(intervals);
        return intervals;
    }

    public CompositeMediaReader
      (
      MediaStreamKey descr,
      IArchiveSource loader,
      bool fsctlUsed = false)
    {
        _description = descr;
        _source = loader;
        _fsctlUsed = fsctlUsed;
    }

    private IEnumerable<Gardalor.NewArchive.IMediaReader<MediaDescription>>
      EnumerateReaders()
    {
        foreach (var key in
          MediaDescription.
          GetKeysForArchive(
          _description))
        {
            // Because the yield sits inside using, each reader is disposed as soon as the caller's
            // loop moves to the next key or ends, so a reader must not be kept beyond its own
            // iteration.
            using (var reader =
              new ArchiveMediaReader(
                key, _source,
                _fsctlUsed))
            {
                yield return reader;
            }
        }
    }

    /// <summary>
    /// Layer index 0 gets a merge interval of 3 seconds and every other index gets 60, e.g. Index 2
    /// gives 60.
    /// </summary>
    private static double GetMergeIntervalSec(MediaDescription a)
    {
        return a.Index != 0
          ? 60 : 3;
    }
}
