/*
 * Base class for RTSP stream sources on an ONVIF device. It stores the substream list and the
 * profile choice, decides which substream counts as primary or secondary, and leaves connecting,
 * disconnecting and stream listing to subclasses. It also keeps two process-wide maps keyed by
 * endpoint address, each holding Primary and Secondary entries that start as null, so every
 * instance on the same endpoint shares the same maps.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Network;
using Basic.Utils.Time;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;


namespace CameraStreaming
{
    internal abstract class RtspStreamSourceBase : OnvifDeviceConnectionBase
    {
        #region

        private readonly SubStreamParameters[] subStreams;
        private readonly bool useAlternativeProfile;
        private string streamUri;
        private int currentStreamIndex;

        #endregion

        protected RtspStreamSourceBase(ConnectionParameters parameters, SubStreamParameters[] streams, bool alternativeProfile,
            bool skipLookup)
            : base(parameters, streams, alternativeProfile, skipLookup)
        {
            subStreams = streams;
            useAlternativeProfile = alternativeProfile;
        }

        public string StreamUri
        {
            get { return streamUri; }
            protected set { streamUri = value; }
        }


        public int CurrentStreamIndex
        {
            get { return currentStreamIndex; }
            protected set { currentStreamIndex = value; }
        }

        protected bool HasMultipleStreams()
        {
            return subStreams.Length > 1;
        }

        /// <summary>
        /// A single substream is always primary; otherwise the flag picks index 1 when false and
        /// index 0 when true.
        /// </summary>
        protected SubStreamParameters GetPrimaryStream()
        {
            if (subStreams.Length == 1)
            {
                return subStreams[0];
            }

            return (useAlternativeProfile == false) ? subStreams[1] : subStreams[0];
        }

        /// <summary>
        /// With a single substream and useAlternativeProfile false, this returns the same entry as
        /// GetPrimaryStream. With useAlternativeProfile true it reads index 1, which needs at least
        /// two entries.
        /// </summary>
        protected SubStreamParameters GetSecondaryStream()
        {
            return useAlternativeProfile == false ? subStreams[0] : subStreams[1];
        }

        protected string GetProfileName()
        {
            // The same flag that swaps primary and secondary also selects the profile name.
            return useAlternativeProfile ? "mcAltMediaProfile" : "mcMediaProfile";
        }

        #region

        /// <summary>
        /// Static, so stored values outlive each instance and are shared by all sources with the
        /// same endpointAddress.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>>
            streamTypeMaps =
                new ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>>();

        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>>
            secondaryStreamTypeMaps =
                new ConcurrentDictionary<string, ConcurrentDictionary<StreamTypes, string>>();

        #endregion

        public abstract void ConnectStream(Basic.Protocols.RtspRtp.Rtsp.ConnectionType connectionType);

        public abstract void Disconnect();

        public abstract System.Collections.Generic.List<StreamInfo> GetStreamInfos();

        /// <summary>
        /// Squared distance of a resolution from 640x480, where smaller means closer. For example,
        /// 800x600 gives 160² + 120² = 40000, and 640x480 gives 0.
        /// </summary>
        protected static int ComputeCenterDistance(int width, int height)
        {
            return ((width - 640) * (width - 640)) + ((height - 480) * (height - 480));
        }

        #region

        protected ConcurrentDictionary<StreamTypes, string> GetStreamTypeMap()
        {
            // Under contention GetOrAdd may run the factory more than once, but only one map is
            // stored and returned to all callers.
            return streamTypeMaps.GetOrAdd(endpointAddress, _ =>
            {
                return new ConcurrentDictionary<StreamTypes, string>
                {
                    [StreamTypes.Primary] = null,
                    [StreamTypes.Secondary] = null
                };
            });
        }

        #endregion

        #region

        protected ConcurrentDictionary<StreamTypes, string> GetSecondaryStreamTypeMap()
        {
            // Same per-endpoint pattern as GetStreamTypeMap, but kept in a separate dictionary.
            return secondaryStreamTypeMaps.GetOrAdd(endpointAddress, _ =>
            {
                return new ConcurrentDictionary<StreamTypes, string>
                {
                    [StreamTypes.Primary] = null,
                    [StreamTypes.Secondary] = null
                };
            });
        }

        #endregion
    }
}
