using RecordKey = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name
internal interface IRecordLookup
{
    ThinningLayer FindRecordByKey(RecordKey key);
}
