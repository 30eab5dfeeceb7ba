internal interface IRecordLookup
{
    ThinningLayer FindRecordByKey(RecordKey key);
}
