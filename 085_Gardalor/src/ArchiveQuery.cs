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
	/// Null means this variant carries no index data.
	/// </summary>
	public virtual byte[] GetIndexFromEvent(Gardalor.Analysis.TrackerNS.TrackElementEvent trackElementEvent)
	{
		return null;
	}
}
