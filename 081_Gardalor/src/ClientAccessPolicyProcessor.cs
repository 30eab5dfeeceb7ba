/*
 * Answers the clientaccesspolicy.xml request without authentication. The reply is a fixed
 * cross-domain policy that admits callers from any http or https domain, with any request headers,
 * to every path under the root.
 */
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "clientaccesspolicy.xml", RequestProcessorType = typeof(ClientAccessPolicyProcessor))]
public class ClientAccessPolicyProcessor : StaticTextRequestProcessor
{
  private const string PolicyXml =
  "<?xml version=\"1.0\" encoding=\"utf-8\"?>  \r\n" +
  "<access-policy>  \r\n" +
  "    <cross-domain-access>  \r\n" +
  "        <policy>  \r\n" +
  "            <allow-from http-request-headers=\"*\">  \r\n" +
  "                <!-- IMPORTANT! Include these lines -->\r\n" +
  "                <domain uri=\"http://*\"/>  \r\n" +
  "                <domain uri=\"https://*\"/>  \r\n" +
  "            </allow-from>  \r\n" +
  "            <grant-to>  \r\n" +
  "                <resource path=\"/\" include-subpaths=\"true\"/>  \r\n" +
  "            </grant-to>  \r\n" +
  "        </policy>  \r\n" +
  "    </cross-domain-access>  \r\n" +
  "</access-policy>";

  public ClientAccessPolicyProcessor()
  {
  }

  /// <summary>
  /// The base class gets the policy text only through this override, and it is the same text on
  /// every call.
  /// </summary>
  protected override string GetPolicyText()
  {
    return PolicyXml;
  }
}
