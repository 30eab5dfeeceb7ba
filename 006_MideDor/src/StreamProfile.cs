/*
 * Holds one profile parsed from a camera reply: its number, normalized name, URL and type. The
 * values are set once in the constructor and are read-only from outside.
 */
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core;

internal class StreamProfile
{
    public int Index { get; private set; }

    public string Name { get; private set; }

    public string Url { get; private set; }

    public DLink_NIPCA_ProfileType Type { get; private set; }

    public StreamProfile(int index, string name, string url, DLink_NIPCA_ProfileType type)
    {
        Index = index;
        Name = name;
        Url = url;
        Type = type;
    }
}
