using System;

/// <summary>
/// What the archive keeps about one media stream description (MediaDescriptionStore's value): the depth range of
/// its thinning rule in days (Kind), the archive that registered it (Key), the channel's name (Label) and the
/// thinning layer it is written with.
/// </summary>
internal class StoredRecord
{
    /// <summary>What a registry hands back for a description it does not hold.</summary>
    public static readonly StoredRecord EmptyRecord = new StoredRecord(PointD.NoneCoords, Guid.Empty, string.Empty, ThinningLayer.Disabled);

    public readonly PointD Kind;
    public readonly Guid Key;
    public readonly string Label;
    public readonly ThinningLayer Layer;

    public StoredRecord(PointD kind, Guid key, string label, ThinningLayer layer)
    {
        Kind = kind;
        Key = key;
        Label = label;
        Layer = layer;
    }

    /// <summary>
    /// Its length as BinarySerializer writes it: the header, the depth range, the archive's Guid and the name (a 4-byte
    /// count and its UTF-16 bytes); the layer is not written.
    /// </summary>
    public int SerializedSize
    {
        get { return SerializationHelper.GetHeaderSize() + Kind.SerializedSize + 16 + 4 + System.Text.Encoding.Unicode.GetByteCount(Label); }
    }
}
