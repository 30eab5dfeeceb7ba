/*
 * Event argument carrying one RusGuard log message to NewMessage subscribers.
 */
namespace CalraTec {
    class RusGuardLogMessageArg : System.EventArgs {
        public RusGuardLogMessageArg(LogMessage message) {
            Message = message;
        }

        public LogMessage Message { get; private set; }
    }
}
