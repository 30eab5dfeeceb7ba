/*
 * Default monitoring behaviour service: frame resolution is not checked, unless a subclass
 * overrides this.
 */
using Localization;

namespace Gardalor.Monitoring
{
    public class DefaultMonitoringBehaviour : IService, IMonitoringBehaviour
    {
        #region Свойства

        public virtual bool MustCheckFrameResolution
        {
            get { return false; }
        }
        #endregion

    }
}
