/*
 * Holds one video channel's display flags, keyed by a Guid, and maps them to and from a single XML
 * element whose attributes carry the id and each flag as text. FromXml reads leniently and falls
 * back to a default for any value that is absent or fails to parse. SaveToXml appends a new
 * "ChannelDsc" element under the given parent rather than updating an existing one, so callers
 * must clear old entries first.
 */
using System.Xml;
using System;
using System.Globalization;

//Настройки подсчета людей для каждого видеоканала, настраиваются по отдельности.
// (ChannelDisplaySettings: named apart from the tracker's Gardalor.Analysis.TrackerNS.ChannelSettings, which the global-namespace
// files of the people counter mean by ChannelSettings.)
public class ChannelDisplaySettings
{
    private const string ChannelNodeName = "ChannelDsc";
    private const string IdAttribute = "id";
    private const string ShowTrackRectsAttribute = "showTrackRects";
    private const string ShowTracksAttribute = "showTracks";
    private const string ShowZonesAttribute = "showZones";
    private const string ShowPcAttribute = "showPC";
    private const string ShowPcTrackAttribute = "showPCTrack";
    private const string ShowAlertCountAttribute = "showAlertCount";
    private const string CountStartTimeAttribute = "countStartTime";
    private const string CountPeriodIndexAttribute = "countPeriodIndex";

    Guid _id;
    bool _showTrackRects;
    bool _showTracks;
    bool _showZones;
    bool _showPc;
    bool _showPcTrack;
    bool _showAlertCount;


    public Guid Id { get { return this._id; } set { this._id = value; } }
    public bool ShowTrackRects { get { return this._showTrackRects; } set { this._showTrackRects = value; } }
    public bool ShowTracks { get { return this._showTracks; } set { this._showTracks = value; } }
    public bool ShowZones { get { return this._showZones; } set { this._showZones = value; } }
    public bool ShowPc { get { return this._showPc; } set { this._showPc = value; } }
    public bool ShowPcTrack { get { return this._showPcTrack; } set { this._showPcTrack = value; } }
    public bool ShowAlertCount { get { return this._showAlertCount; } set { this._showAlertCount = value; } }

    /// <summary>
    /// The parameters run zones, tracks, pc, pc track, track rects, alert count, which is not the
    /// field order, so positional calls must follow this list.
    /// </summary>
    public ChannelDisplaySettings(Guid id, bool showZones, bool showTracks, bool showPc, bool showPcTrack, bool showTrackRects, bool showAlertCount)
    {
        this._id = id;
        this._showZones = showZones;
        this._showTracks = showTracks;
        this._showPc = showPc;
        this._showPcTrack = showPcTrack;
        this._showTrackRects = showTrackRects;
        this._showAlertCount = showAlertCount;
    }



    /// <summary>
    /// Reads through GetOrCreateAttribute, so any attribute missing from nd is added to it with an
    /// empty value as a side effect of reading; an empty value then fails to parse and the default
    /// stays.
    /// </summary>
    public static ChannelDisplaySettings FromXml(XmlDocument dc, XmlNode nd)
    {
        Guid id = Guid.Empty;
        bool showTracks = false;
        bool showZones = false;
        bool showPc = false;
        bool showPcTrack = false;
        // Track rectangles and the alert count default to shown, the other flags to hidden, and
        // the id to Guid.Empty.
        bool showTrackRects = true;
        bool showAlertCount = true;
        DateTime countStartTime = DateTime.Now;
        int countPeriodIndex = 0;

        // These four parses share one try, so the first failure stops the rest: an unparsable id
        // leaves id, showTracks, showZones and showPc all at their defaults even when those later
        // attributes are valid.
        try
        {
            id = Guid.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, IdAttribute).Value);
            showTracks = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowTracksAttribute).Value);
            showZones = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowZonesAttribute).Value);
            showPc = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowPcAttribute).Value);
        }
        catch { }

        // Each later value has its own try, so one bad attribute affects only itself.
        try
        { showPcTrack = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowPcTrackAttribute).Value); }
        catch { }

        try
        { showTrackRects = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowTrackRectsAttribute).Value); }
        catch { }

        try
        {
            showAlertCount = bool.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, ShowAlertCountAttribute).Value);
        }
        catch { }

        try
        {
            countStartTime = DateTime.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, CountStartTimeAttribute).Value);
        }
        catch { }
        try
        {
            countPeriodIndex = int.Parse(XmlHelper.GetOrCreateAttribute(dc, nd, CountPeriodIndexAttribute).Value);
        }
        catch { }

        ChannelDisplaySettings result = new ChannelDisplaySettings(id, showZones, showTracks, showPc, showPcTrack, showTrackRects, showAlertCount);
        
        return result;
    }

    /// <summary>
    /// Writes the id in Guid's default hyphenated form and each flag as "True" or "False" through
    /// the invariant culture, which Guid.Parse and bool.Parse in FromXml read back.
    /// </summary>
    public void SaveToXml(XmlDocument dc, XmlNode nd)
    {
        // A new element is created on every call, even if one with this id already sits under nd.
        XmlNode node = dc.CreateElement(ChannelNodeName);
        nd.AppendChild(node);

        XmlHelper.GetOrCreateAttribute(dc, node, IdAttribute).Value = _id.ToString();
        XmlHelper.GetOrCreateAttribute(dc, node, ShowTrackRectsAttribute).Value = _showTrackRects.ToString(CultureInfo.InvariantCulture);
        XmlHelper.GetOrCreateAttribute(dc, node, ShowTracksAttribute).Value = _showTracks.ToString(CultureInfo.InvariantCulture);
        XmlHelper.GetOrCreateAttribute(dc, node, ShowZonesAttribute).Value = _showZones.ToString(CultureInfo.InvariantCulture);
        XmlHelper.GetOrCreateAttribute(dc, node, ShowPcAttribute).Value = _showPc.ToString(CultureInfo.InvariantCulture);
        XmlHelper.GetOrCreateAttribute(dc, node, ShowPcTrackAttribute).Value = _showPcTrack.ToString(CultureInfo.InvariantCulture);
        XmlHelper.GetOrCreateAttribute(dc, node, ShowAlertCountAttribute).Value = _showAlertCount.ToString(CultureInfo.InvariantCulture);
    }
}
