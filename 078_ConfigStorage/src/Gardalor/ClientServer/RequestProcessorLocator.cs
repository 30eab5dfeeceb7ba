using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The server commands of the raw "command" request by the name its "type" parameter gives (lower case, the names
	/// of the command API): a new command for each request, its constructor's parameters the server's services.
	/// </summary>
	public class RequestProcessorLocator
	{
		private static readonly Dictionary<string, Type> CommandTypes = new Dictionary<string, Type>
		{
			{ "getprofiles", typeof(MapListProcessor) },
			{ "externalalarmend", typeof(ExternalAlarmEndProcessor) },
			{ "externalalarmstart", typeof(ExternalAlarmStartProcessor) },
			{ "createarchivemark", typeof(ArchiveMarkProcessor) },
			{ "generateexternalevent", typeof(ExternalEventProcessor) },
			{ "getallregisteredevents", typeof(EventDescriptionsProcessor) },
			{ "getchannelsstates", typeof(ChannelStatesProcessor) },
			{ "findarchive", typeof(CheckArchiveProcessor) },
			{ "gettime", typeof(ServerTimeProcessor) },
			{ "recordingondevice", typeof(SetRecordingModeCommandProcessor) },
			{ "setdeviceoutput", typeof(SetDigitalOutputProcessor) },
			{ "recording", typeof(ToggleRecordingCommandProcessor) },
			{ "disablelimitarchiverecordrate", typeof(LimitArchiveRecordRateProcessor) },
			{ "getissues", typeof(SelfDiagnosticsReportProcessor) },
			{ "simulateproblem", typeof(SelfDiagnosticsActionProcessor) },
		};

		private readonly IServiceLocator _services;

		public RequestProcessorLocator(IServiceLocator services)
		{
			_services = services;
		}

		public CommandProcessor ResolveCommandProcessor(string commandType)
		{
			Type type;
			if (commandType == null || !CommandTypes.TryGetValue(commandType, out type))
				throw new ServiceResolveException("Unknown command: " + commandType);
			var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(c => c.GetParameters().Length).First();
			var resolve = typeof(IServiceLocator).GetMethod("Resolve");
			var arguments = constructor.GetParameters()
				.Select(p => resolve.MakeGenericMethod(p.ParameterType).Invoke(_services, null)).ToArray();
			return (CommandProcessor)constructor.Invoke(arguments);
		}
	}
}

namespace Gardalor
{
	/// <summary>No service stands under the name asked for (RequestProcessorLocator: no command of that type).</summary>
	public class ServiceResolveException : GardalorException
	{
		public ServiceResolveException(string message) : base(message)
		{
		}
	}

	/// <summary>The HTTP API's log of what its requests asked for ("HttpExternalCommand": the command's type).</summary>
	public static class HttpLog
	{
		public static void LogComment(string source, string[] values)
		{
			LoggerFactory.GetLogger("HttpApi").LogInfo(source + ": " + string.Join(", ", values));
		}
	}
}
