using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ArchiveChannel;

// ReSharper disable once CheckNamespace
public struct ObjectDescriptor
{
    /// <summary>
    /// Groups an object's metadata, version, scan region and feature list in one value.
    /// </summary>
    public ObjectMetadata Metadata;
    public int Version;
    public ScanRegion Region;
    public List<ObjectFeature> Features;
}

// ReSharper restore once CheckNamespace
