/*
 * Declares per-drive thinning layer lookup and the building of time spans from days.
 */
using MacroscopSDK;

internal interface IThinningLayerLookup { ThinningLayer FindEntry(ArchiveDrive id);}

internal interface ITimeSpanFactory{ArchiveTimeSpan CreateTimeSpan(double days);}
