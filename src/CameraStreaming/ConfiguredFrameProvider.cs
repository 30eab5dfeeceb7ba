using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    /// <summary>
    /// This provider reports its stream state through one SNMP walker, created once and reused
    /// across every call.
    /// </summary>
    internal class ConfiguredFrameProvider : SnmpFrameProviderBase
    {
        #region Private Fields

        private readonly SnmpWalkerBase snmpWalker = new CameraSnmpWalker();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredFrameProvider"/> class.
        /// </summary>
        /// <param name="connectionParameters">Camera connection setting.</param>
        /// <param name="subStreamParameters">Stream parameters.</param>
        public ConfiguredFrameProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
        }

        #endregion Public Constructors

        #region Protected Properties

        /// <summary>
        /// Returns the SNMP walker of the camera.
        /// </summary>
        protected override SnmpWalkerBase GetStreamState()
        {
            // The same walker instance is always returned, so any state it holds lasts across
            // connections.
            return snmpWalker;
        }

        #endregion Protected Properties
    }
}
