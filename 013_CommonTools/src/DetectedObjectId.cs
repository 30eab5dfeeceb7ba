using System;

/// <summary>
/// Represents an Id for identification
/// </summary>
public class DetectedObjectId : IEquatable<IDetectedObject>, IDetectedObject
{
    /// <summary>
    /// Stores the first unique identifier value.
    /// </summary>
    public readonly Guid First;

    /// <summary>
    /// Represents the second unique identifier value.
    /// </summary>
    public readonly Guid Second;

    /// <summary>
    /// Initializes a new instance of the DetectedObjectId class.
    /// </summary>
    /// <param name="replicationId">The replication ID.</param>
    /// <param name="objId">The object ID.</param>
    public DetectedObjectId(Guid replicationId, Guid objId)
    {
        First = replicationId;
        Second = objId;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The object to compare with the current object.</param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public bool Equals(IDetectedObject other)
    {
        var concrete = other as DetectedObjectId;
        // With a null or other IDetectedObject type, concrete is null and Guid.Equals gets a null
        // object, so the result is false instead of an exception.
        return First.Equals(concrete?.First)
               && Second.Equals(concrete?.Second);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
        return Equals(obj as IDetectedObject);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
    public override int GetHashCode()
    {
        // XOR is symmetric, so swapping First and Second gives the same hash even though Equals
        // treats them as different; equal Guids hash to zero.
        return First.GetHashCode() ^ Second.GetHashCode();
    }
}
