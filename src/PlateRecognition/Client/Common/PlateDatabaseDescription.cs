/*
 * Identifies a plate database by host, channel and name, and serves as the key under which client
 * caches are stored and found.
 */
using System;

namespace PlateRecognition.Client.Common
{
    public class PlateDatabaseDescription : IEquatable<PlateDatabaseDescription>
    {
        public PlateDatabaseDescription(Guid databaseHostId, Guid channelId, string databaseName)
        {
            DatabaseHostId = databaseHostId;
            ChannelId = channelId;
            DatabaseName = databaseName;
        }

        public Guid DatabaseHostId { get; }

        public Guid ChannelId { get; }

        public string DatabaseName { get; }

        bool IEquatable<PlateDatabaseDescription>.Equals(PlateDatabaseDescription other)
        {
            return Equals(other as object);
        }

        /// <summary>
        /// Two descriptions are equal when their DatabaseHostId and DatabaseName match; ChannelId
        /// is not compared. Null, or an object of another type, is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PlateDatabaseDescription;
            if (other == null)
            {
                return false;
            }

            if (DatabaseHostId != other.DatabaseHostId)
            {
                return false;
            }

            if (DatabaseName != other.DatabaseName)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal descriptions hash alike.
        /// DatabaseName must not be null here, or this call throws.
        /// </summary>
        public override int GetHashCode()
        {
            return DatabaseHostId.GetHashCode() ^ DatabaseName.GetHashCode();
        }
    }
}
