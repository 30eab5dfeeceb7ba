/*
 * Holds the identity and description of channels. ChannelKey names a router channel by slot,
 * channel id, session label and an optional feed device, plus a settable token, and compares by
 * value. ChannelInfo is a read-only record of a feed device's id, title, tag and channel slot.
 */
using System.Security.Principal;
using Basic;
using System.Net.Cache;
using System.Web;

namespace MideDor
{
    public class ChannelKey
    {
        private readonly int? _feedDeviceId;
        private readonly int _routerChannelNumber;
        private readonly string _routerChannelId;
        private readonly string _sessionId;
        /// <summary>
        /// Token is the only field that can change after construction.
        /// </summary>
        private string _token;
        public ChannelKey(int channelNumber, string channelId, string sessionId, int? feedDeviceId)
        {
            _routerChannelNumber = channelNumber;
            _routerChannelId = channelId;
            _sessionId = sessionId;
            _feedDeviceId = feedDeviceId;
        }
        public int? Rank => _feedDeviceId;
        public int Slot => _routerChannelNumber;
        public string ChannelId => _routerChannelId;
        public string Label => _sessionId;
        public string Token { get => _token; set => _token = value; }
        public override bool Equals(object obj)
        {
            // Null and objects of any other type are never equal to a key.
            if (!(obj is ChannelKey channelKey))
            {
                return false;
            }

            // All five values must match, and strings compare by content.
            return channelKey.Slot == Slot
                && channelKey.ChannelId == ChannelId
                && channelKey.Rank == Rank
                && channelKey.Token == Token
                && channelKey.Label == Label;
        }

        public override int GetHashCode()
        {
            // Token is left out because it is settable; keys equal under Equals still hash alike.
            unchecked
            {
                // Starts from Slot and folds in each field times 31. Slot 2 with null ChannelId,
                // Label and Rank gives 62, then 1922, then 59582.
                int hash = Slot;
                hash = hash * 31 + (ChannelId != null ? ChannelId.GetHashCode() : 0);
                hash = hash * 31 + (Label != null ? Label.GetHashCode() : 0);
                // A null Rank hashes to 0, the same as a null string.
                hash = hash * 31 + Rank.GetHashCode();
                return hash;
            }
        }
    }

    public class ChannelInfo
    {
        private readonly string _tag;
        private readonly string _feedDeviceId;
        private readonly string _name;
        private readonly int _feedChannelNumber;
        /// <summary>
        /// Nothing can be changed after construction.
        /// </summary>
        public ChannelInfo(string id, string title, string tag, int slot)
        {
            _feedDeviceId = id;
            _name = title;
            _feedChannelNumber = slot;
            _tag = tag;
        }
        public int Slot => _feedChannelNumber;
        public string Id => _feedDeviceId;
        public string Title => _name;
        public string Tag => _tag;
    }
}
