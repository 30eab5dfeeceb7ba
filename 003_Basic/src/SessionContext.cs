/*
 * Bundles one session's completion event, credentials, request headers, retry count and result
 * lines.
 */
using System.Threading;

using System.Net;

using Basic.Utils;

using Basic.Logging;


internal struct SessionContext
{
  public System.Threading.ManualResetEvent CompletionEvent;
  public System.Net.NetworkCredential Credentials;
  public string[] RequestHeaders;
  public int RetryCount;
  public string[] ResultLines;
}
