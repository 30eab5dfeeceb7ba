/*
 * Builds a one-block ChunkReadResult from a stored record. ReadChain reads the record's own chunk
 * as the head and, when readAll is set, walks back through earlier headers via UpdatedTicks to
 * fill the block's items. An UpdatedTicks of -1 ends any walk early with status NeedDependens.
 * When the head's IsSourceStreamHasBFrames flag is set and the block holds fewer than four items,
 * ReadDependencies walks further back from the oldest item and prepends what it finds. FillBlock
 * is a separate fallback that pads such a block with copies of its head.
 */
using System.Linq;
using Gardalor.NewArchive;
using ChunkEntry = RecordBatch; // the block read: its head and the items it depends on

internal partial class ClusterChainReader
{
  /// <summary>
  /// Record.Size gives how many earlier chunks go into items; with readAll false only the head is
  /// read and items stays empty.
  /// </summary>
  public static ChunkReadResult ReadChain(
    StoredRecord2 record,
    FileReaderHelpers.HeaderReader readHeader,
    FileReaderHelpers.ChunkReader readChunk,
    bool readAll
  )
  {
    var parts = record.Size;
    var result = new ChunkReadResult
    {
      Status = FileReadingStatuses.Success,
      Chunks = new ChunkEntry[1]
    };
    if (!readAll)
    {
      result.Chunks[0] = new ChunkEntry
      {
        items = new RecordSnapshot[0],
        Head = readChunk(
          record.Offset)
      };
      return result;
    }
    result.Chunks[0] = new ChunkEntry
    {
      items = new RecordSnapshot[parts]
    };
    var isFirst = true;
    // The first pass (index == parts) reads the record itself into Head; each later pass steps to
    // the previous header and stores its chunk at index, so for Size 3 the slots items[2],
    // items[1], items[0] are filled in that order, leaving the oldest at 0.
    for (int index = parts;
      index >= 0; index--)
    {
      if (!isFirst)
      {
        // -1 means there is no earlier header, so the walk stops and the partly filled block is
        // returned with NeedDependens.
        if (record.UpdatedTicks == -1)
        {
          result.Status = FileReadingStatuses.NeedDependens;
          break;
        }
        record = readHeader(
          record.UpdatedTicks
         );
      }
      var offset = record.Offset;
      var voffsets = result.Chunks[0];
      if (isFirst)
      {
        voffsets.Head = readChunk(offset);
      } else
      {
        voffsets.items[index] = readChunk(offset);
      }
      if (isFirst)
      {
        isFirst = false;
      }
    }
    if (result.Status == FileReadingStatuses.NeedDependens)
    {
      return result;
    }

    // Further dependencies are read only for blocks whose head has the B-frames flag and which
    // still hold fewer than four items.
    if (!HasAdjustOffsets(result.Chunks[0]))
    {
      return result;
    }

      if (IsPartCountEnough(result.Chunks[0]))
      {
        return result;
      }
    
      return ReadDependencies(readHeader, readChunk, result);
  }


  public static bool HasAdjustOffsets(
    ChunkEntry a)
  {
    return a.Head
          .Key
          .KeyData
          .DataFromSql
          .IsSourceStreamHasBFrames;
  }

  public static void FillBlock(
    ref ChunkEntry info)
  {
      if (!HasAdjustOffsets(info))
          return;

    if (IsPartCountEnough(info))
      return;

    // The block is padded to exactly four items, each one the head itself.
    info.items = new RecordSnapshot[4];
    for (int index =
      0; index < info.items.Length;
      index++)
    {
      info.items[index] =
        info.Head;
    }
  }


  private static bool IsPartCountEnough(
    ChunkEntry a)
  {
    // Four items is the threshold shared by ReadChain and FillBlock.
    return a.ItemCount >= 0x4;
  }


  private static ChunkReadResult
  ReadDependencies(
    FileReaderHelpers.HeaderReader readHeader,
    FileReaderHelpers.ChunkReader readChunk,
    ChunkReadResult result
  )
  {
    var first = result.Chunks[0];
    // A head whose record Size is 0 has no items, so the extra chain starts from the head;
    // otherwise it starts from items[0], the oldest chunk already read.
    var isEmpty =
      first.Head
      .Record.Size == 0;
    
    var prmOffsetStruct = isEmpty ? first.Head : first.items[0];
    var status = result.Status;
    RecordSnapshot[] headers;
    
    ReadHeaderChain(readHeader, readChunk, prmOffsetStruct,
      ref status, out headers);

    // The newly read, older headers go before the existing items so that index 0 stays the oldest.
    if (!isEmpty)
    {
      var merged = headers.ToList();
      merged.AddRange(first.items);
      headers = merged.ToArray();
    }

    result.Chunks[0].items =
      headers;
    result.Status = status;
    return result;
  }

  private static void
    ReadHeaderChain(
    FileReaderHelpers.HeaderReader readHeader,
    FileReaderHelpers.ChunkReader readChunk,
    RecordSnapshot snapshot,
    ref FileReadingStatuses status,
    out RecordSnapshot[] headers
    )
  {
    // With no earlier header the output is four unset slots and status NeedDependens.
    var previous = snapshot.Record.UpdatedTicks;
    if (previous == -1)
    {
      headers = new RecordSnapshot[0x4];
      status = FileReadingStatuses.NeedDependens;
      return;
    }
    var header = readHeader(previous);
    
    // A header Size of 0 is treated as 4; the array has count + 1 slots because the first header
    // read is stored at index count, e.g. Size 2 fills slots 2, 1 and then 0.
    var count = header.Size == 0 ? 0x4 :
      header.Size;
    headers = new RecordSnapshot[count + 1];
    bool isFirst = true;
    for (int index = count;
      index >= 0; index--)
    {
      if (!isFirst)
      {
        // Returning here leaves the lower slots unset while status reports NeedDependens.
        if (header.UpdatedTicks == -1)
        {
          status = FileReadingStatuses.NeedDependens;
          return;
        }


        header =
          readHeader(header.UpdatedTicks);
      }

  var chunk =
    readChunk(header.Offset);
  headers[index] = chunk;

  if (isFirst)
  {
    isFirst = false;
  }
  }
  }
}
