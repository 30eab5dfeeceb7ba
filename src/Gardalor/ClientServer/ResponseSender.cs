using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The answers of the raw "command" request: the command's result as JSON (XML when the client accepts XML
	/// first), its failures as a status with a short text.
	/// </summary>
	public class ResponseSender
	{
		private readonly Action<HttpStatusCode, string, string> _send;
		private readonly bool _xml;

		private ResponseSender(Action<HttpStatusCode, string, string> send, bool xml)
		{
			_send = send;
			_xml = xml;
		}

		/// <summary>The query's "responsetype" (json or xml) chooses the form first, as the server's other raw answers do (ResponseFormatter); else the Accept type.</summary>
		public static ResponseSender Create(Action<HttpStatusCode, string, string> send, Dictionary<string, string> queryParameters, string acceptType)
		{
			string responseType;
			if (queryParameters != null && queryParameters.TryGetValue("responsetype", out responseType) && !string.IsNullOrEmpty(responseType))
				return new ResponseSender(send, responseType.Equals("xml", StringComparison.OrdinalIgnoreCase));
			return new ResponseSender(send, acceptType != null && acceptType.IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0);
		}

		public void SendResult(object result)
		{
			if (result == null)
			{
				_send(HttpStatusCode.OK, string.Empty, "text/plain");
				return;
			}
			if (!_xml)
			{
				_send(HttpStatusCode.OK, JsonConvert.SerializeObject(result), "application/json");
				return;
			}
			using (var writer = new StringWriter())
			{
				new XmlSerializer(result.GetType()).Serialize(writer, result);
				_send(HttpStatusCode.OK, writer.ToString(), "text/xml");
			}
		}

		public void SendUnknownCommand()
		{
			_send(HttpStatusCode.BadRequest, "Unknown command", "text/plain");
		}

		public void SendInvalidArguments()
		{
			_send(HttpStatusCode.BadRequest, "Invalid arguments", "text/plain");
		}

		public void SendClientNotFound()
		{
			_send(HttpStatusCode.NotFound, "Client not found", "text/plain");
		}

		public void SendInternalError()
		{
			_send(HttpStatusCode.InternalServerError, "Internal error", "text/plain");
		}
	}
}
