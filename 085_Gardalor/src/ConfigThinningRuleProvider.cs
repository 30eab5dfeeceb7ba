using Gardalor.NewArchive;
using StorageDescription = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name

//Определяет какой layerDescription будет использован для processingPlan
internal class ConfigThinningRuleProvider : IRecordLookup
{
    private readonly IDownloadRegistry _registry;

    public ConfigThinningRuleProvider(IDownloadRegistry precessingPlan)
    {
        _registry = precessingPlan;
    }

    public ThinningLayer FindRecordByKey(StorageDescription storage)
    {
        StoredRecord result;
        // The result of TryGetEntry is ignored, so a missing entry leaves the result at its
        // default value.
        _registry.TryGetEntry(storage, out result);
        return result.Layer;
    }
}
