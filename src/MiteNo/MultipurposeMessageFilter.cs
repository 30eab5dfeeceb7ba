/*
 * Combines the message-type, employee and driver filters built from one channel's settings into a
 * single check that passes only if every filter passes.
 */
using CalraTec;

namespace MiteNo {
    class MultipurposeMessageFilter : IMessageFilter {
        private readonly System.Collections.Generic.List<IMessageFilter> _filters =
            new System.Collections.Generic.List<IMessageFilter>();

        public MultipurposeMessageFilter(RusGuardChannelSettings channelSettings) {
            var filter1 = new MsgTypeFilter(channelSettings.MsgTypeFilterSettings);
            _filters.Add(filter1);

            var filter2 = new EmployeeFilter(channelSettings.EmployeeFilterSettings);
            _filters.Add(filter2);

            var filter3 = new DriverFilter(channelSettings.DriverFilterSettings);
            _filters.Add(filter3);
        }

        #region Implementation of IMessageFilter

        public bool VerifyMessage(LogMessage message) {
            // Stops at the first rejecting filter, so later filters, and the GUID parsing in them,
            // run only for messages the earlier ones accepted.
            foreach (var filter in _filters)
            {
                if (!filter.VerifyMessage(message))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
