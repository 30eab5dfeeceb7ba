/*
 * An immutable description of one camera video profile: its channel, profile number, name,
 * encoding format and resolution, as parsed from the camera's profile listing.
 */
using Gardalor.Config;

#region #using directives

using Gardalor.IpDevices.Util;

#endregion

internal class VideoProfile
    {
        private readonly int _channelNumber;
        private readonly int _number;
        private readonly string _name;
        private readonly Resolution _resolution;


public int ChannelNumber => _channelNumber;
public int Number => _number;
public string Name => _name;
public VideoStreamFormats VideoStreamFormat { get; }
public Resolution Resolution => _resolution;

        /// <summary>
        /// Profiles built without a channel are placed on channel 0.
        /// </summary>
        public VideoProfile(int number, string name, VideoStreamFormats videoStreamFormat, Resolution resolution)
            : this(0, number, name, videoStreamFormat, resolution)
        {
        }

        public VideoProfile(int channelNumber, int number, string name, VideoStreamFormats videoStreamFormat, Resolution resolution)
        {
            _channelNumber = channelNumber;
            _number = number;
            _name = name;
            VideoStreamFormat = videoStreamFormat;
            _resolution = resolution;
        }

/// <summary>
/// Two profiles are equal when number, name, format and resolution all match. Channel number is not
/// compared, so the same profile seen on two channels compares equal. Names are compared with
/// ordinal, case-sensitive equality.
/// </summary>
public override bool Equals(object b)
        {
            var other = b as VideoProfile;
            if (other == null) {
                return false;
            }
            return (Number == other.Number)
                   && (Name == other.Name)
                   && (VideoStreamFormat == other.VideoStreamFormat)
                   && Resolution.Equals(other.Resolution);
        }
    }
