using FirebirdSql.Data.FirebirdClient;
using System;

/// <summary>
/// One stored-procedure variant for the track search. Each subclass keeps its procedure text, its
/// name and its select template in step.
/// </summary>
public abstract class ArchiveQuery
{
	protected abstract string SelectTemplate
	{
		get;
	}

	public abstract string ProcedureName
	{
		get;
	}

	protected abstract string CreateScript
	{
		get;
	}

	public abstract Guid EventTypeGuid
	{
		get;
	}

	/// <summary>
	/// Chooses the procedure that also joins motion-object index data only when withIndexData is
	/// set.
	/// </summary>
	public static ArchiveQuery Create(bool withIndexData)
	{
		if (withIndexData)
		{
			return new IndexedTrackQuery();
		}
		return new FindTracksQuery();
	}
	/// <summary>
	/// Only the create-or-alter script runs here; id and table are not used.
	/// </summary>
	public void ExecuteScript(FbCommand cmd, Guid id, FirebirdTable table)
	{
		cmd.CommandText = CreateScript;
		cmd.ExecuteNonQuery();
	}

	/// <summary>
	/// The select of the procedure for the search's line (x1, y1, x2, y2), direction, time range (t0 = fromTime,
	/// tk = the search's toTime), row count, place (x_min, x_max, y_min, y_max) and sizes (w_min, w_max, h_min,
	/// h_max). The search gives them in parts of the frame, the table holds them in the tracker's whole units
	/// (0..65000). LineCrossDir1 counts the crossings the tripwire counts for it (Z &lt;= 0 here, direction 1),
	/// LineCrossDir2 the others (direction -1), any other mode both (0).
	/// </summary>
	public string ComposeSearchByTrackerBounds(Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams qo, DateTime fromTime)
	{
		var line = qo.TrackerSearchParams;
		int direction = line.Mode == Alrelin.ZalraRo.Lib.RequestMode.LineCrossDir1 ? 1
			: line.Mode == Alrelin.ZalraRo.Lib.RequestMode.LineCrossDir2 ? -1 : 0;
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, SelectTemplate,
			Units(line.Left), Units(line.Top), Units(line.Right), Units(line.Bottom), direction,
			FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, fromTime),
			FirebirdTable.ConvertValueForDb(Gardalor.Archiving.ArchiveDbDataType.DateTime, qo.toTime),
			qo.objectsNum,
			Units(qo.place.Left), Units(qo.place.Right), Units(qo.place.Top), Units(qo.place.Bottom),
			Units(qo.minSizeW), Units(qo.maxSizeW), Units(qo.minSizeH), Units(qo.maxSizeH));
	}

	/// <summary>A part of the frame in the tracker's units (DetectionRequest.ScaleUnits).</summary>
	private static int Units(double part)
	{
		return (int)Math.Round(part * 65000d);
	}

	/// <summary>
	/// Null means this variant carries no index data.
	/// </summary>
	public virtual byte[] GetIndexFromEvent(Gardalor.Analysis.TrackerNS.TrackElementEvent trackElementEvent)
	{
		return null;
	}
}
