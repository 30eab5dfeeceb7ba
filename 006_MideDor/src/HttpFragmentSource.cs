/*
 * Reads one archive file over HTTP: the constructor builds a web request from the connection
 * parameters and file query, with Basic credentials, and GetResponseStream sends it and returns
 * the body.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.IO;
using System.Net;
// A downloaded fragment's reader is the file's HTTP response (FileDownloadPipeline.OpenDownload reads GetResponseStream).
using ArchiveRecordReaderBase = System.Net.WebResponse;

internal class HttpFragmentSource : ArchiveRecordReaderBase {
	private readonly WebRequest request;

	public HttpFragmentSource(ConnectionParameters connectionParameters, string fileQueryUri) {
		var cgiRequest = new CgiRequest2(connectionParameters, fileQueryUri);
		var uri = new Uri(cgiRequest.Address);
		var credentials = new CredentialCache();
		// The credentials are keyed on scheme, host and port only, so they match any path on that
		// server.
		var authority = new Uri(uri.GetLeftPart(UriPartial.Authority));
		credentials.Add(authority, "Basic", cgiRequest.Credentials);
		request = WebRequestFactory.CreateWebRequest(cgiRequest);
		request.Credentials = credentials;
	}

	public override Stream GetResponseStream() {
		return request.GetResponse().GetResponseStream();
	}
}
