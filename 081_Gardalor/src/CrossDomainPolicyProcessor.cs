/*
 * Answers HTTP requests for crossdomain.xml, which are registered as needing neither auth nor
 * license, with an XML policy body. ProcessRequest closes the request input stream and sets an XML
 * content type with UTF-8 encoding. It then sends the contents of Web/crossdomain.xml under the
 * app path if that file exists, and otherwise the text from GetPolicyXml. Exceptions are logged,
 * not rethrown.
 */
using System;
using System.IO;
using Gardalor.ClientServer;
using Gardalor.Log;
using System.Text;

[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "crossdomain.xml", RequestProcessorType = typeof(CrossDomainPolicyProcessor))]
public class CrossDomainPolicyProcessor : RequestProcessorBase
{
	private const string DefaultPolicyXml = "<?xml version=\"1.0\"?><!DOCTYPE cross-domain-policy SYSTEM \"http://www.macromedia.com/xml/dtds/cross-domain-policy.dtd\"><cross-domain-policy><allow-access-from domain=\"*\" /></cross-domain-policy>";

	public CrossDomainPolicyProcessor()
	{
	}

	/// <summary>
	/// Subclasses can override this to supply a different fallback policy; it is read only when the
	/// file on disk is missing.
	/// </summary>
	protected virtual string GetPolicyXml()
	{
		return DefaultPolicyXml;
	}

	public override void ProcessRequest()
	{
		try
		{
			base.responce().InStream().Close();
			base.context().setResponceType("application/xml");
			base.context().setProtocolEncoding(Encoding.UTF8);
			string path = Path.Combine(AppPathProvider.GetAppPath(), "Web", "crossdomain.xml");
			byte[] policyBytes;
			if (File.Exists(path))
			{
				string s = File.ReadAllText(path);
				policyBytes = Encoding.UTF8.GetBytes(s);
			}
			else
			{
				policyBytes = Encoding.UTF8.GetBytes(this.GetPolicyXml());
			}
			// Length comes from the encoded byte count, not the string length, so multi-byte UTF-8
			// characters in the file are counted correctly.
			base.context().setResponceLength((long)policyBytes.Length);
			base.context().OutStream().Write(policyBytes, 0, policyBytes.Length);
		}
		catch (Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "Ошибка при обработке crossdomain.xml по http");
		}
	}
}
