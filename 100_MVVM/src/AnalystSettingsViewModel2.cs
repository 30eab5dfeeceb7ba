/*
 * Keeps one AnalystSettings object and exposes its zones to a settings screen, where each AodZone
 * pairs a ZoneBase (name, id, mask map) with its ZoneAnalystSettings. LoadSettings must run before
 * any other member, because every other member reads through _Settings. Most setters pick a zone
 * by its position in ZonesWithSettings and write straight into that object, so GetSettings later
 * returns the edited state. Selection changes are pushed out through ZoneIndexChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using AbandonedObjectDetection;
using GUISDK;
using MacroscopSDK;
using System.Windows;
using AnalyseSDK.AnalyseAPI;

internal class AnalystSettingsViewModel2
{

    #region Fields

    /// <summary>
    /// Stays null until LoadSettings runs, and every other member dereferences it.
    /// </summary>
    public AnalystSettings _Settings;
    #endregion

    public void LoadSettings(AnalystSettings settings)
    {
        this._Settings = settings;
    }

    #region Binding Paths
    /// <summary>
    /// Each get builds a fresh collection, so adding to or removing from the returned collection
    /// does not change the zone list; only a set writes back.
    /// </summary>
    public ObservableCollection<ZoneBase> ZoneMasks
    {
        get { return this.GetBaseZones(); }
        set { this.SetBaseZones(value); }
    }

    private ObservableCollection<ZoneBase> GetBaseZones()
    {
        var collection = new ObservableCollection<ZoneBase>();
        foreach (var zone in this._Settings.ZonesWithSettings)
        {
            collection.Add(zone.Base);
        }

        return collection;
    }

    /// <summary>
    /// Matches incoming zones to stored ones by Id and swaps in the incoming ZoneBase. Incoming
    /// zones whose Id matches nothing are ignored, and no zone is ever added or removed. Because of
    /// the break, only the first stored zone with a given Id is replaced.
    /// </summary>
    private void SetBaseZones(ObservableCollection<ZoneBase> value)
    {
        foreach (var baseZone in value)
        {
            foreach (var zone in this._Settings.ZonesWithSettings)
            {
                if (zone.Base.Id.Equals(baseZone.Id))
                {
                    zone.Base = baseZone;
                    break;
                }
            }
        }
    }

    #endregion

    #region Actions
    public void ZoneIndexChanged(int index)
    {
        OnZoneIndexChanged(index);
    }

    /// <summary>
    /// The new zone's analysis settings are built from the last existing zone's settings, so the
    /// list must not be empty or the index Count - 1 throws. The name number is the count before
    /// adding, plus one: with two existing zones the name is the default name followed by 3.
    /// </summary>
    public void AddNewZone(ZoneBase newZone)
    {
        var zoneSettings = new ZoneAnalystSettings(this._Settings.ZonesWithSettings[this._Settings.ZonesWithSettings.Count - 1].ZoneSettings);
        var aodZone = new AodZone(newZone, zoneSettings);
        aodZone.Base.Name = Localization.Strings.BrirarelSDK.ZoneDefaultName + " " + (this._Settings.ZonesWithSettings.Count + 1).ToString(CultureInfo.InvariantCulture);
        this._Settings.ZonesWithSettings.Add(aodZone);
    }

    public void DeleteZone(Guid zoneId)
    {
        // The break after Remove is required, because continuing a foreach over a collection that
        // has just changed throws InvalidOperationException. An Id with no match leaves the list
        // unchanged.
        foreach (var zone in this._Settings.ZonesWithSettings)
        {
            if (zone.Base.Id.Equals(zoneId))
            {
                this._Settings.ZonesWithSettings.Remove(zone);
                break;
            }
        }
    }

    public ZoneAnalystSettings GetZoneSettings(int index)
    {
        return this._Settings.ZonesWithSettings[index].ZoneSettings;
    }

    public ObservableCollection<AodZone> GetZones()
    {
        return _Settings.ZonesWithSettings;
    }

    /// <summary>
    /// Each call builds a new default settings object and reads one value from it, so it reports
    /// the defaults, not any zone's current value.
    /// </summary>
    public TimeSpan GetDefaultMaxDetectionTime()
    {
        return ZoneAnalystSettings.DefaultSettings().MaxDetectionTime;
    }

    public TimeSpan GetDefaultMinDetectionTime()
    {
        return ZoneAnalystSettings.DefaultSettings().MinDetectionTime;
    }

    public void SetNewMode(ZoneAnalystMode selectedMode, int index)
    {
        this._Settings.ZonesWithSettings[index].ZoneSettings.ZoneAnalystMode = selectedMode;
    }

    public void UpdateZoneName(string value, int index)
    {
        this._Settings.ZonesWithSettings[index].Base.Name = value;
    }

    /// <summary>
    /// Returns the values read back from the zone settings after the assignment, so the caller gets
    /// whatever the properties now hold rather than the argument itself.
    /// </summary>
    public Size SetNewMinSize(Size setted, int index)
    {
        this._Settings.ZonesWithSettings[index].ZoneSettings.MinObjectWidthKoef = setted.Width;
        this._Settings.ZonesWithSettings[index].ZoneSettings.MinObjectHeightKoef = setted.Height;
        return new Size(this._Settings.ZonesWithSettings[index].ZoneSettings.MinObjectWidthKoef,
                        this._Settings.ZonesWithSettings[index].ZoneSettings.MinObjectHeightKoef);
    }

    public Size SetNewMaxSize(Size setted, int index)
    {
        this._Settings.ZonesWithSettings[index].ZoneSettings.MaxObjectWidthKoef = setted.Width;
        this._Settings.ZonesWithSettings[index].ZoneSettings.MaxObjectHeightKoef = setted.Height;
        return new Size(this._Settings.ZonesWithSettings[index].ZoneSettings.MaxObjectWidthKoef,
                        this._Settings.ZonesWithSettings[index].ZoneSettings.MaxObjectHeightKoef);
    }

    public TimeSpan SetNewAlarmTime(TimeSpan setted, int index)
    {
        this._Settings.ZonesWithSettings[index].ZoneSettings.AlarmTime = setted;
        return this._Settings.ZonesWithSettings[index].ZoneSettings.AlarmTime;
    }

    public TimeSpan SetNewWarningTime(TimeSpan setted, int index)
    {
        this._Settings.ZonesWithSettings[index].ZoneSettings.WarningTime = setted;
        return this._Settings.ZonesWithSettings[index].ZoneSettings.WarningTime;
    }

    public void SetNewZoneMask(byte[,] value, int index)
    {
        this._Settings.ZonesWithSettings[index].Base.Map = value;
    }
    #endregion

    #region Events
    /// <summary>
    /// A plain public delegate field, so assigning it replaces any earlier handler. It is raised
    /// with the zone at the new index, not with the index itself.
    /// </summary>
    public Action<AodZone> ZoneIndexChangedEvent;
    #endregion

    #region Private Methods
    /// <summary>
    /// Does nothing when no handler is set. An out-of-range index throws only when a handler
    /// exists, since the list is read only inside the check.
    /// </summary>
    private void OnZoneIndexChanged(int index)
    {
        if (this.ZoneIndexChangedEvent != null)
        {
            this.ZoneIndexChangedEvent(this._Settings.ZonesWithSettings[index]);
        }
    }

    public AnalystSettings GetSettings()
    {
        return _Settings;
    }

    #endregion
}
