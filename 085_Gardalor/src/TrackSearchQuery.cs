/*
 * Base for the two track-search procedures: Create picks the variant, InstallProcedure runs its
 * script on the caller's command, and subclasses supply the SQL.
 */
using FirebirdSql.Data.FirebirdClient;
using System;

public abstract class TrackSearchQuery {
	protected abstract string SelectCommandFormat { get; }

	public abstract string ProcedureName { get; }

	protected abstract string ProcedureScript { get; }

	public abstract Guid EventTypeId { get; }

	public static TrackSearchQuery Create(bool withIndexData) {
		if (withIndexData) {
			return new IndexedTrackSearchQuery();
		}
		return new BasicTrackSearchQuery();
	}

	/// <summary>
	/// Uses only the command; id and context are ignored.
	/// </summary>
	public void InstallProcedure(FbCommand command, Guid id, ProcedureContext context) {
		command.CommandText = ProcedureScript;
		command.ExecuteNonQuery();
	}

	public virtual byte[] GetIndexFromEvent(Gardalor.Analysis.TrackerNS.TrackElementEvent trackElementEvent) {
		return null;
	}
}
