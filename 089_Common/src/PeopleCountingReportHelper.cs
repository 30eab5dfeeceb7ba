/*
 * Builds semicolon-separated CSV report text from count snapshots. The columns builder picks
 * header names and row cells by variant: Default writes time, in, out and inside, OnlyIn writes
 * time and in, and OnlyOut writes time and out. PeopleCountingCsvWriter appends the header and
 * rows into the caller's StringBuilder and resolves the channel name once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Gardalor;
using Gardalor.Analysis.TrackerNS;

using Tracking.Common;

internal class PeopleCountingReportColumnsBuilder
{
  private readonly PeopleCountingVariant _pcVariant;

  private readonly static List<string> _defaultColumns = new List<string>() {"time", "in", "out", "inside"};

  public PeopleCountingReportColumnsBuilder(PeopleCountingVariant pcVariant)
  {
    _pcVariant = pcVariant;
  }

  public List<string> GetHeaderColumns()
  {
    switch (_pcVariant)
    {
      case PeopleCountingVariant.Default:
        // Returns the shared static list itself, so callers must not modify it.
        return _defaultColumns;
      case PeopleCountingVariant.OnlyIn:
        return new List<string>() {_defaultColumns[0], _defaultColumns[1],};
      case PeopleCountingVariant.OnlyOut:
        return new List<string>() {_defaultColumns[0], _defaultColumns[2],};
    }
    // Any other variant gives null, both here and in GetRowValues.
    return null;
  }

  public List<string> GetRowValues(CountSnapshot item)
  {
    switch (_pcVariant)
    {
      case PeopleCountingVariant.Default:
        // The timestamp is converted to local time and formatted with the invariant culture, e.g.
        // "03/05/2024 14:30:00" for 5 March.
        return new List<string>() {item.Timestamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture), item.InCount.ToString(), item.OutCount.ToString(), item.TotalCount.ToString(),};
      case PeopleCountingVariant.OnlyIn:
        return new List<string>() {item.Timestamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture), item.InCount.ToString(),};
      case PeopleCountingVariant.OnlyOut:
        return new List<string>() {item.Timestamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture), item.OutCount.ToString(),};
    }
    return null;
  }
}

public class PeopleCountingCsvWriter
{
  private const char separator = ';'; //если разделителем выбирать " , " , то при открытии в Excel все ломается
  private readonly string _channelName;
  private readonly PeopleCountingReportColumnsBuilder _columnsBuilder;
  private readonly IPluginsConfigReader _pluginsConfigReader;

  public PeopleCountingCsvWriter(Guid channelId, PeopleCountingVariant pcVariant, IPluginsConfigReader pluginsConfigReader)
  {
    if (pluginsConfigReader == null) throw new ArgumentNullException("pluginsConfigReader");
    _pluginsConfigReader = pluginsConfigReader;
    // Looked up only once; an unknown channel leaves an empty name.
    _channelName = GetChannelName(channelId);
    _columnsBuilder = new PeopleCountingReportColumnsBuilder(pcVariant);
  }

  public string ChannelName()
  {
    return _channelName;
  }

  private string GetChannelName(Guid channelId)
  {
    var channelDescription = _pluginsConfigReader.FindChannel(channelId);
    if (channelDescription == null) return "";
    var channelName = channelDescription.Name;
    return channelName;
  }

  /// <summary>
  /// Every cell, including the last, is followed by the separator, so a Default header reads
  /// "time;in;out;inside;" before the line break.
  /// </summary>
  public void WriteHeader(StringBuilder report)
  {
    foreach (var column in _columnsBuilder.GetHeaderColumns())
    {
      report.Append(column);
      report.Append(separator);
    }
    report.Append(Environment.NewLine);
  }

  /// <summary>
  /// Writes one line per snapshot, in list order, with the same trailing separator as the header.
  /// </summary>
  public void WriteRows(StringBuilder report, List<CountSnapshot> items)
  {
    foreach (var item in items)
    {
      foreach (var itemColumn in _columnsBuilder.GetRowValues(item))
      {
        report.Append(itemColumn);
        report.Append(separator);
      }
      report.Append(Environment.NewLine);
    }
  }
}
