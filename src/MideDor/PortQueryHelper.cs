/*
 * Reads a numeric port from a camera's http.asp page under one process-wide lock, so concurrent
 * callers query one at a time. Any failure returns false and leaves port at -1.
 */
using System.Net;
using Basic.Text.Xml;
using Basic.Deprecated.Trace;
using Basic.Utils.Text;

namespace MideDor {
	public static class PortQueryHelper {
		private static readonly object SyncRoot = new object();


		public static bool TryGetOldSpookPort(NetworkCredential credentials, string address, out int port) {
			port = -1;
			try {
				lock(SyncRoot) {
					string str_result = HttpDeviceHelper.GetTextWithOptions(credentials, string.Format("http://{0}/http.asp", address), false, true, null, "\r\n", false, 15000);
					if(!string.IsNullOrEmpty(str_result)) {
						// The value is the text between '(' and ')' found through the
						// old_spook_port and Number markers. If it is not an integer, int.Parse
						// throws, and the general catch logs the error.
						string port_value = LegacyStringHelper.ExtractBetweenDelimiters(str_result, "old_spook_port", "Number", new char[]{'('}, new char[]{')'});
						port = int.Parse(port_value);
						return true;
					}
				}
			} catch(System.Threading.ThreadInterruptedException) {
			} catch(System.Threading.ThreadAbortException) {
			} catch(System.Exception ex) {
				ErrorLogger.LogException(ex, string.Empty);
			}
			return false;
		}
	}
}
