using MacroscopSDK;

/// <summary>
/// Finds the thinning layer entry for a drive.
/// </summary>
internal interface IThinningLayerLookup { ThinningLayer FindEntry(ArchiveMediaDescriptionKey id);}

/// <summary>
/// Builds an archive time span from a length in days, fractions allowed.
/// </summary>
internal interface ITimeSpanFactory{ISyncScopeProvider CreateTimeSpan(double days);}
