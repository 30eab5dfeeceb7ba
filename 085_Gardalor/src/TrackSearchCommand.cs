/*
 * Abstract base for the two Firebird track searches: Create returns the indexed or plain variant,
 * and ExecuteCreateScript installs that variant's stored procedure.
 */
using System;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using FirebirdSql.Data.FirebirdClient;

public abstract class TrackSearchCommand
{
	public static TrackSearchCommand Create(bool withIndexData)
	{
		if (withIndexData)
		{
			return new IndexedTrackSearch();
		}

		return new PlainTrackSearch();
	}

	/// <summary>
	/// Runs the variant's CREATE OR ALTER script, so repeating the call replaces the procedure
	/// rather than failing.
	/// </summary>
	public void ExecuteCreateScript(FbCommand command, Guid guid, ExecuteContext context)
	{
		command.CommandText = this.CreateScript;
		command.ExecuteNonQuery();
	}

	public virtual byte[] GetIndexFromEvent(TrackElementEvent trackElementEvent)
	{
		return null;
	}
	protected abstract string SelectQueryFormat { get; }
	public abstract string ProcedureName { get; }
	protected abstract string CreateScript { get; }
	public abstract Guid EventTypeId { get; }
}
