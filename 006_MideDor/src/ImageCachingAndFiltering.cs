/// <summary>
/// ChannelKey is a value key whose Equals compares position, channel id, optional index, label and
/// the settable Note, while GetHashCode folds all but Note together with a multiplier of 31.
/// ChannelItem separately holds an id, label, note and position that are fixed at construction.
/// </summary>
public class ChannelKey
{
    public ChannelKey (int position, string channelId, string label, int? optionalIndex)
    {
        Position = position;
        ChannelId = channelId;
        Label = label;
        // Without a value the property keeps its default, which is also null.
        if (optionalIndex.HasValue) {
            OptionalIndex = optionalIndex;
        }
    }

    public int? OptionalIndex { get; }
    public int Position { get; }
    public string ChannelId { get; }
    public string Label { get; }
    public string Note { get; set; }

    public override bool Equals (object obj)
    {
        // A null or non-ChannelKey argument becomes null here and so compares unequal.
        var objKey = obj as ChannelKey;
        if (objKey != null) {
            return objKey.Position == Position
                && objKey.ChannelId == ChannelId
                && objKey.OptionalIndex == OptionalIndex
                && objKey.Note == Note
                && objKey.Label == Label;
        }
        return false;
    }

    public override int GetHashCode ()
    {
        // Note is left out because it is settable; keys equal under Equals still hash alike.
        unchecked {
            int hash = Position;
            hash = hash * 31 + (ChannelId != null ? ChannelId.GetHashCode () : 0);
            hash = hash * 31 + (Label != null ? Label.GetHashCode () : 0);
            // A missing index hashes as 0.
            hash = hash * 31 + OptionalIndex.GetHashCode ();
            return hash;
        }
    }
}

public class ChannelItem
{
    public ChannelItem (string id, string label, string note, int position)
    {
        Id = id;
        Label = label;
        Note = note;
        Position = position;
    }

    public int Position { get; }
    public string Id { get; }
    public string Label { get; }
    public string Note { get; }
}
