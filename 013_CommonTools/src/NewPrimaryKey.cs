/*
 * Wraps a Guid as an IDetectedObject whose equality and hash code come only from that Guid, so two
 * instances holding the same Guid compare equal.
 */
using System;

public class NewPrimaryKey : IEquatable <IDetectedObject>, IDetectedObject
{
	public readonly Guid Value;

	public NewPrimaryKey(Guid theObjectId)
	{
		Value = theObjectId;
	}

	#region Equality members

	public bool Equals(IDetectedObject other)
	{
		if (other is NewPrimaryKey record)
			return Value.Equals(record.Value);
		return false;
	}

	public override bool Equals(object other)
	{
		return Equals(other as IDetectedObject);
	}

	public override int GetHashCode()
	{
		return Value.GetHashCode();
	}

	#endregion
}
