/// <summary>
/// Finds face-detection rows in a Firebird archive table and turns each one into a face-photo frame
/// link. FindFaces first asks for the earliest archive time of the channel. It then builds one
/// SELECT from a time window, a per-channel clause, and optional place, size and row-count clauses,
/// and binds a parameter for each placeholder it fills in. BuildChannelsCondition joins the clauses
/// from BuildChannelCondition with OR. Both helpers add their parameters to the same command
/// collection that FindFaces later executes. The log delegate is called only when no earliest time
/// is found.
/// </summary>
class FaceSearchQuery {
  private readonly System.Action<string, System.Guid, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams, System.Exception> _log;
  public FaceSearchQuery(System.Action<string, System.Guid, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams, System.Exception> log) { _log = log; }
  public System.Collections.Generic.List<Gardalor.Archiving.FramePartLink> FindFaces(FirebirdSql.Data.FirebirdClient.FbCommand command, System.Guid archiveId, Gardalor.Archiving.InteractiveSearch.InteractiveSearchChannelParams channelParams, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, IArchiveService archiveService, FirebirdTable table, int maxCount) {
    System.Guid channel = channelParams.Channel;
    System.DateTime fromTime = channelParams.FromTime;
    // objectsNum only sets the list's starting capacity; the number of rows is limited by maxCount
    // in the query.
    System.Collections.Generic.List<Gardalor.Archiving.FramePartLink> links = new System.Collections.Generic.List<Gardalor.Archiving.FramePartLink>(((Gardalor.Search.SearchParams)searchParams).objectsNum);
    // Place filtering is skipped when the search area covers a rectangle that starts at 0.01 with
    // width and height 0.99, which is close to the whole normalized frame.
    bool filterByPlace = !searchParams.place.Contains(new System.Windows.Rect(0.01, 0.01, 0.99, 0.99));
    // Size filtering is on if either bound is tighter than the full frame: maxSizeW 1.0 with
    // maxSizeH 0.5 turns on the max filter.
    bool filterByMaxSize = !(searchParams.maxSizeW >= 0.99) || !(searchParams.maxSizeH >= 0.99);
    bool filterByMinSize = !(searchParams.minSizeW <= 0.01) || !(searchParams.minSizeH <= 0.01);
    System.Collections.Generic.List<System.Guid> channels = new System.Collections.Generic.List<System.Guid>() {channel};
    System.Nullable<System.DateTime> minTime = FirebirdArchiveDbManager.GetEarliestArchiveTime(archiveId, archiveService, channels);
    // Without an earliest archive time no query runs, and the caller gets an empty list.
    if (!minTime.HasValue) {
      _log.Invoke("FindFaces minTime=null", archiveId, searchParams, null);
      return links;
    }
    // With an empty prefix and continueFromStart false, each channel gives a srcid clause with an
    // exclusive time window on the id column. Its indexed parameters go into command.Parameters
    // now, before the shared ones below.
    string channelsCondition = BuildChannelsCondition(searchParams, command.Parameters, "", false);
    // Placeholder 7 becomes a Firebird FIRST n row limit when maxCount is positive. Placeholder 5
    // is a box-overlap test, and 9 and 10 are the width and height bounds. Rows are ordered by
    // timestamp, then id.
    command.CommandText = string.Format("select {7} * from {0} WHERE timestmp <= @endtime {1} AND ({2}) {5} {9} {10} ORDER BY timestmp, id;", new object[] {EventCatalog.GetInstance().EventDescriptions[typeof (Gardalor.RealTimeFrameProviding.FaceDetectedEvent).GUID].DatabaseName, " AND timestmp >= @archiveMinTime", channelsCondition, "", "", (!filterByPlace ? "" : " AND @r >= l AND @b >= t AND @l <= r AND @t <= b "), "", (!(maxCount > 0) ? "" : "FIRST "+maxCount), "", (!filterByMaxSize ? "" : " AND ((r - l) <= @maxW) AND ((b - t) <= @maxH) "), (!filterByMinSize ? "" : " AND ((r - l) >= @minW) AND ((b - t) >= @minH) ")});
    if (channel != System.Guid.Empty) {
      command.Parameters.AddWithValue("@srcid", channel);
    }
    command.Parameters.AddWithValue("@timestmp", FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, fromTime));
    command.Parameters.AddWithValue("@mintimestmp", FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, minTime.Value));
    command.Parameters.AddWithValue("@archiveMinTime", FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, minTime.Value));
    command.Parameters.AddWithValue("@endtime", FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, ((Gardalor.Search.SearchParams)searchParams).toTime));
    // The place test keeps boxes that overlap the area, not only boxes inside it. With place Left
    // 0.2 and Right 0.5, a face with l 0.4 and r 0.7 passes, because 0.5 >= 0.4 and 0.2 <= 0.7.
    if (filterByPlace) {
      command.Parameters.AddWithValue("@r", searchParams.place.Right);
      command.Parameters.AddWithValue("@b", searchParams.place.Bottom);
      command.Parameters.AddWithValue("@l", searchParams.place.Left);
      command.Parameters.AddWithValue("@t", searchParams.place.Top);
    }
    if (filterByMaxSize) {
      command.Parameters.AddWithValue("@maxW", searchParams.maxSizeW);
      command.Parameters.AddWithValue("@maxH", searchParams.maxSizeH);
    }
    if (filterByMinSize) {
      command.Parameters.AddWithValue("@minW", searchParams.minSizeW);
      command.Parameters.AddWithValue("@minH", searchParams.minSizeH);
    }
    using (FirebirdSql.Data.FirebirdClient.FbDataReader reader = command.ExecuteReader()) {
      // ReadRecord loads each row into table, and the row is then converted through archive data
      // into a decoded face event.
      while (table.ReadRecord(reader)) {
        ArchiveDbData data = ArchiveTableCompiler.ToArchiveData(table);
        Gardalor.RealTimeFrameProviding.CoreEvent coreEvent = ArchiveDbConverter.DecompileToEvent(EventCatalog.GetInstance().EventDescriptions[typeof (Gardalor.RealTimeFrameProviding.FaceDetectedEvent).GUID], data, true);
        Gardalor.RealTimeFrameProviding.FaceDetectedEvent faceEvent = (Gardalor.RealTimeFrameProviding.FaceDetectedEvent)(object)coreEvent.RawEvent;
        // The face rectangle is built from its top-left (L, T) and bottom-right (R, B) corners.
        Gardalor.Archiving.FramePartLink link = new Gardalor.Archiving.FramePartLink(faceEvent.Id, coreEvent.ChannelId, ((Gardalor.RealTimeFrameProviding.RawEvent)faceEvent).EventTime, null, new System.Windows.Rect(new System.Windows.Point(faceEvent.L, faceEvent.T), new System.Windows.Point(faceEvent.R, faceEvent.B)), null, Gardalor.Archiving.FramePartLinkType.FacePhoto);
        links.Add(link);
      }
    }
    return links;
  }
  private static string BuildChannelsCondition(Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, FirebirdSql.Data.FirebirdClient.FbParameterCollection parameters, string prefix, bool continueFromStart) {
    string condition = null;
    int index = 0;
    // index goes up for every channel, even one whose clause is empty, so a parameter suffix
    // matches the channel's position in ChannelParams.
    foreach (Gardalor.Archiving.InteractiveSearch.InteractiveSearchChannelParams channelParams in searchParams.ChannelParams) {
      string channelCondition = BuildChannelCondition(index, channelParams, parameters, prefix, searchParams, continueFromStart);
      if (channelCondition != "") {
        if (condition == null) {
          condition = channelCondition;
        } else {
          condition = condition+" OR "+channelCondition;
        }
      }
      index++;
    }
    // Returns null when no channel gives a clause.
    return condition;
  }
  private static string BuildChannelCondition(int index, Gardalor.Archiving.InteractiveSearch.InteractiveSearchChannelParams channelParams, FirebirdSql.Data.FirebirdClient.FbParameterCollection parameters, string prefix, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, bool continueFromStart) {
    System.Guid channel = channelParams.Channel;
    System.Guid startObject = channelParams.StartObject;
    // The "mi." prefix reads the object id from the moid column instead of id.
    string idColumn = prefix=="mi." ? "moid" : "id";
    string condition = "";
    if (continueFromStart) {
      // In continue mode with no start object, the clause stays empty and the caller skips this
      // channel.
      if (startObject != System.Guid.Empty) {
        // For index 1 this matches rows at @starttime1 whose id is above @startid1, so the scan
        // resumes just after the start object.
        string startCondition = string.Format(" ("+prefix+"timestmp = @starttime{0} AND "+prefix+idColumn+" > @startid{0}) ", index);
        parameters.AddWithValue(string.Format("@startid{0}", index), FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.Guid, startObject));
        condition = string.Format("("+prefix+"srcid = @srcid{0} AND {1} {2})", index, startCondition, "");
      }
    } else {
      // Both time bounds are exclusive, so rows exactly at FromTime or ToTime are left out.
      condition = string.Format("("+prefix+"srcid = @srcid{0} AND "+prefix+"timestmp > @starttime{0} {2} AND "+prefix+"timestmp < @endtime{0})", index, "", "");
    }
    // These three parameters are added in both modes, even when the clause is empty.
    parameters.AddWithValue(string.Format("@starttime{0}", index), FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, channelParams.FromTime));
    parameters.AddWithValue(string.Format("@endtime{0}", index), FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, channelParams.ToTime));
    parameters.AddWithValue(string.Format("@srcid{0}", index), FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.Guid, channel));
    return condition;
  }
}
