/*
 * Receives motion-detection events by posting XML envelopes to the camera's "/tdkcgi" endpoint
 * through a shared CgiWebClient. Subscribe sends escaped credentials and stores the numeric
 * subscription id that the device returns. GetEventMessage polls with that id and sorts the reply
 * with TantosResponseParser. If the device no longer knows the id, the class subscribes again and
 * returns an empty string, so an empty result means no message this round. Subscribe must come
 * before polling, or the id sent is 0. Logout sends a logout envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;
using MideDor.DevCon.Tantos.Models.TSiBeDeVnDn.Alarm;

class TantosEventSubscription
{
	/// <summary>
	/// Namespaces are ignored, and the first element named "id" anywhere below the root is taken. A
	/// missing root or missing element gives an empty string. Text that is not XML makes
	/// XDocument.Parse throw XmlException.
	/// </summary>
	private static String GetSessionID(String content)
	{
		XDocument document = XDocument.Parse(content);
		XElement idElement = document.Root?.Descendants().ToList().FirstOrDefault(x => x.Name.LocalName == "id");
		if (idElement == null)
			return string.Empty;
		string sessionId = idElement.Value;
		return sessionId;
	}

	private readonly ConnectionParameters _conParams;
	private readonly CgiWebClient _commandExecutor;
	/// <summary>
	/// This stays 0 until a subscription succeeds, and it is overwritten whenever GetEventMessage
	/// subscribes again.
	/// </summary>
	private int _sessionId;

	public TantosEventSubscription(CgiWebClient commandExecutor, ConnectionParameters conParams)
	{
		_commandExecutor = commandExecutor;
		_conParams = conParams;
	}

	public void Subscribe()
	{
		SubscribeOnEvent();
	}

	private void SubscribeOnEvent()
	{
		String content = GetSubscribeContent();
		String response = PerformRequest(content);
		String sessionId = GetSessionID(response);
		if (String.IsNullOrEmpty(sessionId))
			throw new DetectionException("Can't subscribe on Tantos event");

		// When TryParse fails it has already set _sessionId to 0 before the throw.
		if (!Int32.TryParse(sessionId, out _sessionId))
			throw new DetectionException("Can't parse id session");
	}

	public string GetEventMessage()
	{
		String getMdMessageContent = GetMdMessageContent();
		String response = PerformRequest(getMdMessageContent);

		switch (TantosResponseParser.ParseResponseStatus(response))
		{
			case TantosMdResponseErrorStatuses.ErrorInSessionId:
				// Any DetectionException from subscribing again reaches the caller of
				// GetEventMessage.
				SubscribeOnEvent();
				return string.Empty;
			case TantosMdResponseErrorStatuses.UnknownDeviceError:
				throw new DetectionException("An error occured in camera");
			case TantosMdResponseErrorStatuses.NoError:
				return response;
			// Status values that no case handles are passed back like a successful reply.
			default:
				return response;
		}

	}

	public void Logout()
	{
		String content = GetUnsubscribeContent();
		// The reply is ignored, so the device's answer to logout is never checked.
		PerformRequest(content);
	}

	private string GetSubscribeContent()
	{
		// SecurityElement.Escape turns characters such as & and < in the credentials into
		// entities, so they cannot break the envelope.
		String result = @"<?xml version=""1.0"" encoding=""utf-8""?>" +
			@"<envelope>" +
			@"<header>" +
			@"<security>username</security>" +
			@"<username>" + System.Security.SecurityElement.Escape(_conParams.Login) + "</username>" +
			@"<password>" + System.Security.SecurityElement.Escape(_conParams.Password) + "</password>" +
			@"</header>" +
			@"<body>" +
			@"<command>get.event.subscribe</command>" +
			@"<content></content>" +
			@"</body>" +
			@"</envelope>";
		return result;
	}

	private string GetMdMessageContent()
	{
		String result = @"<?xml version=""1.0"" encoding=""utf-8""?>" +
			@"<envelope>" +
			@"<header>" +
			@"<security>username</security>" +
			@"<username>" + System.Security.SecurityElement.Escape(_conParams.Login) + "</username>" +
			@"<password>" + System.Security.SecurityElement.Escape(_conParams.Password) + "</password>" +
			@"</header>" +
		 @"<body>" +
		 @"<command>get.event.message</command>" +
		 @"<content>" +
		 @"<id>" + _sessionId + "</id>" +
		 @"</content>" +
		 @"</body>" +
		 @"</envelope>";
		return result;
	}

	private string GetUnsubscribeContent()
	{
		String result = @"<?xml version=""1.0"" encoding=""utf-8""?>" +
			@"<envelope>" +
			@"<header>" +
			@"<security>username</security>" +
			@"<username>" + System.Security.SecurityElement.Escape(_conParams.Login) + "</username>" +
			@"<password>" + System.Security.SecurityElement.Escape(_conParams.Password) + "</password>" +
			@"</header>" +
			@"<body>" +
			@"<command>get.system.logout</command>" +
			@"<content></content>" +
			@"</body>" +
			@"</envelope>";
		return result;
	}

	private string PerformRequest(string content)
	{
		// All three envelopes go to the same path, and new request settings are built for each
		// call.
		CgiRequest2 requestCreator = new CgiRequest2(_conParams, @"/tdkcgi");
		WebRequestData httpPostBodyWriter = new WebRequestData(content);
		String result = HttpRequestHelper.ExecutePostRequestBody(_commandExecutor, requestCreator, httpPostBodyWriter);
		return result;
	}
}

static class TantosResponseParser
{
	public static TantosMdResponseErrorStatuses ParseResponseStatus(string response)
	{
		XDocument document = XDocument.Parse(response);
		// Elements() on Descendants() yields every element at least two levels below the root,
		// each one once.
		List<XElement> rootElements = document.Root.Descendants().Elements().ToList();
		XElement errorElement =
			rootElements.Where(x => x.Name.LocalName == "messagelist").Descendants().ToList().FirstOrDefault(x => x.Name.LocalName == "error");
		if (errorElement != null)
		{
			string value = errorElement.Value;
			if (value.Contains("subscribe id is not exist"))
				return TantosMdResponseErrorStatuses.ErrorInSessionId;
			return TantosMdResponseErrorStatuses.UnknownDeviceError;
		}
		// Otherwise a top-level status element named "error" must hold an integer. For example,
		// <error>0</error> gives NoError, <error>-1</error> gives UnknownDeviceError, a missing
		// element also gives UnknownDeviceError, and non-numeric text throws.
		XElement messageElement = rootElements.FirstOrDefault(x => x.Name.LocalName == "error");
		if (messageElement == null)
			return TantosMdResponseErrorStatuses.UnknownDeviceError;
		int errorCode;
		if (!Int32.TryParse(messageElement.Value, out errorCode))
			throw new DetectionException("Error while parsing md response");
		return errorCode == 0 ? TantosMdResponseErrorStatuses.NoError : TantosMdResponseErrorStatuses.UnknownDeviceError;
	}
}
