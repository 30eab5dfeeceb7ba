/*
 * An immutable UTC time range with value equality, so two fragments with the same bounds compare
 * equal and produce the same hash.
 */
namespace MessengerBotIntegration.SmartAssistant.Types.RestTypes
{
    using System;

    using Newtonsoft.Json;

    [Serializable]
    [GardalorSerializable]
    public class ArchiveFragment
    {
        /// <summary>
        /// The bounds are stored as given, with no check that the start precedes the end.
        /// </summary>
        public ArchiveFragment(DateTime fromTimeUtc, DateTime toTimeUtc)
        {
            FromTimeUtc = fromTimeUtc;
            ToTimeUtc = toTimeUtc;
        }

        [JsonProperty("fromTimeUtc")]
        public DateTime FromTimeUtc { get; }

        [JsonProperty("toTimeUtc")]
        public DateTime ToTimeUtc { get; }

        public override bool Equals(object obj)
        {
            var other = obj as ArchiveFragment;

            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        protected bool Equals(ArchiveFragment other)
        {
            // DateTime.Equals compares ticks only, so two values with the same clock reading but
            // different Kind count as equal.
            return FromTimeUtc.Equals(other.FromTimeUtc)
                   && ToTimeUtc.Equals(other.ToTimeUtc);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so the first hash is multiplied by 397 before
            // the XOR. Overflow wraps because arithmetic is unchecked by default.
            return FromTimeUtc.GetHashCode() * 397 ^ ToTimeUtc.GetHashCode();
        }
    }
}
