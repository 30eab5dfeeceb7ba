using System;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// One face database as the client tells them apart: the analyst (plug-in) and the channel it was found on, and
    /// the database's place (a dedicated server's address, else the system's own) with its id on that place.
    /// Identity is the plug-in, the place and the database id; the channel is left out, so channels sharing a
    /// database share one description.
    /// </summary>
    public class FaceDatabaseDescription : IEquatable<FaceDatabaseDescription>
    {
        public FaceDatabaseDescription(Guid pluginId, Guid channelId, string databaseHost, string databaseName)
        {
            PluginId = pluginId;
            ChannelId = channelId;
            DatabaseHost = databaseHost ?? string.Empty;
            DatabaseName = databaseName ?? string.Empty;
        }

        public Guid PluginId { get; }

        public Guid ChannelId { get; }

        public string DatabaseHost { get; }

        public string DatabaseName { get; }

        public bool Equals(FaceDatabaseDescription other)
        {
            return other != null && PluginId == other.PluginId && DatabaseHost == other.DatabaseHost &&
                   DatabaseName == other.DatabaseName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FaceDatabaseDescription);
        }

        public override int GetHashCode()
        {
            return PluginId.GetHashCode() ^ DatabaseHost.GetHashCode() ^ DatabaseName.GetHashCode();
        }

        /// <summary>The name the database lists (combo boxes) show: the place, then the database id, where set.</summary>
        public override string ToString()
        {
            var place = DatabaseHost.Length == 0 ? Localization.Strings.FaceRecognitionPlugin.ModuleName : DatabaseHost;
            return DatabaseName.Length == 0 ? place : $"{place} - {DatabaseName}";
        }
    }
}
