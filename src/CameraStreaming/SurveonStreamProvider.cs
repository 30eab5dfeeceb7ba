using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Models;

namespace CameraStreaming
{
    /// <summary>
    /// This provider connects through the alarm controller factory's TCP controller, on HTTP port
    /// 80.
    /// </summary>
    public class SurveonStreamProvider : SurveonStreamProviderBase
    {
        #region Private Fields

        private readonly SurveonAlarmControllerFactory alarmControllerFactory;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveonStreamProvider"/> class.
        /// </summary>
        /// <param name="connectionParameters">Camera connection setting.</param>
        /// <param name="subStreamParameters">Stream parameters.</param>
        public SurveonStreamProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            alarmControllerFactory = new SurveonAlarmControllerFactory(GetConnectionParameters());
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Connection procedure.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><b>True</b> if the connection is passed successfully.
        /// <b>False</b> if the connection is canceled.</returns>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The port is set before the base connect runs, so the base uses 80 whatever port is
            // configured.
            SetHttpPort(80);

            // The controller is created on every connect, so a reconnect replaces the previous
            // one.
            AlarmController = alarmControllerFactory.Create(SurveonPortType.TCP);
            return base.OpenStream(cancellationToken);
        }

        #endregion Protected Methods
    }
}
