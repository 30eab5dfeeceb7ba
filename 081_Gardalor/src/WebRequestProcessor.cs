/*
 * Serves static files from the Web folder under the current directory for URLs containing "/web/".
 * ProcessRequest first redirects to this server's HTTPS URL when config requires secure
 * connections. Otherwise it takes the file name from the URL path, unescapes it and resolves a
 * full path. It answers bad request unless that file exists inside the Web tree. An accepted file
 * gets a content type from its extension and cache headers when the type is known, and is then
 * streamed in 256 KB chunks through a pipeline writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer;
using System.IO;
using Gardalor.Log;
using Gardalor.Network;
using Gardalor.Config;
using Gardalor.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "web", RequestProcessorType = typeof(WebRequestProcessor))]
internal class WebRequestProcessor : RequestProcessorBase
{
	public WebRequestProcessor(PlatformServicesProvider platformServicesProvider, ISingleServerConfigReader serverConfigReader, ExternalProxyConnectionParametersChecker externalProxyConnectionParametersChecker)
	{
		this._platformServicesProvider = platformServicesProvider;
		this._serverConfigReader = serverConfigReader;
		this._externalProxyConnectionParametersChecker = externalProxyConnectionParametersChecker;
	}

	/// <summary>
	/// Walks up from the file's parent directory through DirectoryInfo.Parent and compares each
	/// FullName with the root's, using case-sensitive ordinal string equality. For root C:\app\Web
	/// and file C:\app\Web\css\a.css it checks C:\app\Web\css, then C:\app\Web, which matches. A
	/// file with no directory name yields false.
	/// </summary>
	private static bool IsFilePathInDirectoryTree(string directoryPath, string filePath)
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
		string directoryName = Path.GetDirectoryName(filePath);
		if (string.IsNullOrEmpty(directoryName))
		{
			return false;
		}
		for (DirectoryInfo directoryInfo2 = new DirectoryInfo(directoryName); directoryInfo2 != null; directoryInfo2 = directoryInfo2.Parent)
		{
			if (directoryInfo2.FullName == directoryInfo.FullName)
			{
				return true;
			}
		}
		return false;
	}

	public override void ProcessRequest()
	{
		try
		{
			if (!this.TryRedirectToSecureConnection())
			{
				string text = this.TryGetFileName();
				if (string.IsNullOrEmpty(text))
				{
					base.responseBadRequest();
				}
				else
				{
					// Unescaping happens before the path is combined, so encoded segments are
					// resolved by GetFullPath and the tree check below sees the final path.
					text = Uri.UnescapeDataString(text);
					string fullPath = Path.GetFullPath(Path.Combine(ArchiveFlags.CurrentDirectoryPath, "Web", text));
					bool flag = WebRequestProcessor.IsFilePathInDirectoryTree(Path.Combine(ArchiveFlags.CurrentDirectoryPath, "Web"), fullPath);
					// The frame header is added before the existence check, so bad-request answers
					// carry it too.
					this.SetHttpInfraDefenceHeaders();
					if (!File.Exists(fullPath) || !flag)
					{
						base.responseBadRequest();
					}
					else
					{
						base.responce().InStream().Close();
						string text2 = WebRequestProcessor.TryGetContentType(fullPath);
						// Files with an unmapped extension go out with an empty content type and
						// no caching headers.
						if (!string.IsNullOrEmpty(text2))
						{
							this.SetBrowserCacheControlHeaders();
						}
						base.context().setResponceType(text2);
						base.context().setUseCompression(false);
						using (ChannelWriter inputStream = this._platformServicesProvider.PipelineProvider.CreateInputStream(base.context().OutStream(), 5, 0))
						{
							using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							{
								// The 262144-byte (256 KB) buffer is reused for every read.
								byte[] array = new byte[262144];
								base.context().setResponceLength(fileStream.Length);
								int num2;
								while ((num2 = fileStream.Read(array, 0, 262144)) != 0)
								{
									// A false return from Write ends the copy, and the rest of the
									// file is not sent.
									if (!inputStream.Write(array, 0, num2, true))
									{
										break;
									}
								}
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "Ошибка при обработке /web/ по http");
		}
	}

	/// <summary>
	/// Returns false, so the file is served normally, when secure-only mode is off, the connection
	/// is already secure, or the proxy checker reports TLS. Otherwise it looks up the server entry
	/// whose Id matches this server, sets its HTTPS URL as the redirect location and returns true.
	/// First throws if no entry matches, and the outer catch then logs it.
	/// </summary>
	private bool TryRedirectToSecureConnection()
	{
		Guid serverId = this._serverConfigReader.TryGetServerId();
		CommonConfig commonConfig = this._serverConfigReader.TryGetSingleServerConfig().Config;
		bool flag = this._externalProxyConnectionParametersChecker.IsTlsEnabled(base.responce().ConnectionProperty);
		if (!commonConfig.OnlySecureConnectionsAllowedForInternalClients || base.responce().IsConnectionSecure || flag)
		{
			return false;
		}
		string serverUrl = Enumerable.First<SecServer>(commonConfig.Servers, (SecServer s) => s.Id == serverId).GetServerUrl(NetworkProtocol.Https);
		base.context().setResponceRedirectLocation(serverUrl);
		base.LoggerInstance.LogDebug(string.Format("Редирект web-клиента на: {0}", serverUrl));
		return true;
	}

	private void SetBrowserCacheControlHeaders()
	{
		// The Expires value is one month ahead, in the RFC 1123 "R" format that HTTP dates use.
		DateTime dateTime = DateTime.UtcNow.AddMonths(1);
		string val = dateTime.ToString("R");
		base.context().addResponceHeader("Cache-Control", "private");
		base.context().addResponceHeader("Expires", val);
	}

	private void SetHttpInfraDefenceHeaders()
	{
		base.context().addResponceHeader("X-Frame-Options", "deny");
	}

	/// <summary>
	/// Builds the marker "/web/" from this class's registration attribute and returns the path text
	/// after it, up to the first '?' or '#'. For "/web/css/site.css?v=3" it returns "css/site.css".
	/// It returns empty when the attribute or the marker is absent.
	/// </summary>
	private string TryGetFileName()
	{
		string result = string.Empty;
		object obj = Enumerable.FirstOrDefault(base.GetType().GetCustomAttributes(typeof(RawRequestProcessorRegInfoAttribute), true));
		RawRequestProcessorRegInfoAttribute rawRequestProcessorRegInfoAttribute = (obj as RawRequestProcessorRegInfoAttribute);
		if (rawRequestProcessorRegInfoAttribute != null)
		{
			string requestName = rawRequestProcessorRegInfoAttribute.RequestName;
			string text = "/" + requestName + "/";
			if (base.responce().OriginalUrlPath.Contains(text))
			{
				int num = base.responce().OriginalUrlPath.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) + text.Length;
				int num2 = base.responce().OriginalUrlPath.IndexOfAny(new char[]
				{
					'?',
					'#'
				}, num);
				if (num2 < 0)
				{
					result = base.responce().OriginalUrlPath.Substring(num);
				}
				else
				{
					result = base.responce().OriginalUrlPath.Substring(num, num2 - num);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The extension is lower-cased, so ".PNG" maps to image/png. The result is empty when there is
	/// no extension or no mapping.
	/// </summary>
	private static string TryGetContentType(string fileName)
	{
		string result = "";
		string text = Path.GetExtension(fileName);
		if (!string.IsNullOrEmpty(text))
		{
			text = text.ToLowerInvariant();
			if (WebRequestProcessor.EXTENSION_TO_CONTENT_MAP.ContainsKey(text))
			{
				result = WebRequestProcessor.EXTENSION_TO_CONTENT_MAP[text];
			}
		}
		return result;
	}

	/// <summary>
	/// Keys are lower-case with a leading dot to match the lower-cased output of Path.GetExtension.
	/// </summary>
	private static readonly Dictionary<string, string> EXTENSION_TO_CONTENT_MAP = new Dictionary<string, string>
	{
		{
			".html",
			"text/html"
		},
		{
			".htm",
			"text/html"
		},
		{
			".css",
			"text/css"
		},
		{
			".xml",
			"application/xml"
		},
		{
			".js",
			"text/javascript"
		},
		{
			".png",
			"image/png"
		},
		{
			".ico",
			"image/x-icon"
		},
		{
			".swf",
			"application/x-shockwave-flash"
		},
		{
			".xap",
			"application/x-silverlight-app"
		},
		{
			".zip",
			"application/zip"
		},
		{
			".svg",
			"image/svg+xml"
		}
	};

	private readonly PlatformServicesProvider _platformServicesProvider;

	private readonly ISingleServerConfigReader _serverConfigReader;

	private readonly ExternalProxyConnectionParametersChecker _externalProxyConnectionParametersChecker;
}
