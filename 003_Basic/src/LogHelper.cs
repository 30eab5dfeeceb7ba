/*
 * Wraps the camera log manager in static helpers. Every call is forwarded to LogManager, which is
 * stored in LogFacade. The exception overloads log only when IsLoggable accepts the whole
 * inner-exception chain. TraceBytes writes hex dumps to System.Diagnostics.Trace, whose calls
 * compile only because TRACE is defined at the top.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gardalor;
using System.Threading;

public static class LogHelper
{
	// The one camera log holder, LogFacade's (the plug-ins set it under either name).
	public static Gardalor.IMcLogMgr LogManager { get { return LogFacade.LogManager; } set { LogFacade.LogManager = value; } }

	/// <summary>
	/// Walks the InnerException chain recursively. It returns false as soon as any level is a
	/// thread abort or interrupt, and true at the innermost exception otherwise.
	/// </summary>
	public static bool IsLoggable(System.Exception exception)
	{
		if ((object)exception is System.Threading.ThreadAbortException || (object)exception is System.Threading.ThreadInterruptedException) {
			return false;
		}

		if (exception.InnerException == null) {
			return true;
		}

		return IsLoggable(exception.InnerException);
	}

	public static void WriteInfo(string message)
	{
		LogManager.LogInfo(message);
	}

	public static void LogException(System.Exception exception, string message)
	{
		if (IsLoggable(exception)) {
			LogManager.LogException(exception, message);
		}
	}

	public static void LogException(System.Exception exception, string message, string details)
	{
		if (IsLoggable(exception)) {
			// Details are joined to the message with four spaces, while LogError below uses three.
			LogManager.LogException(exception, message + ("    " + details));
		}
	}

	public static void LogError(string message)
	{
		LogManager.LogError(message);
	}

	public static void LogError(string message, string details)
	{
		LogManager.LogError(((message + "   ") + details));
	}

	public static void LogDebug(string message)
	{
		LogManager.LogDebug(message);
	}

	public static void LogDebug(string message, string details)
	{
		LogManager.LogDebug(((message + "    ") + details));
	}

	public static void LogDebugException(System.Exception exception, string message)
	{
		if (IsLoggable(exception)) {
			LogManager.LogDebugException(exception, message);
		}
	}

	public static void CreateLogger(string name, string fileName)
	{
		LogManager.CreateLogger(name, fileName);
	}

	public static void CreateLogger(string name)
	{
		LogManager.CreateLogger(name);
	}

	public static Gardalor.IMcLogger GetLogger(string name)
	{
		return LogManager.GetLogger(name);
	}

	public static void TraceBytes(byte[] bytes, int offset = 0, int length = 0)
	{
		// A length of 0 or less is replaced by the length of the whole array.
		length = length > 0 ? length : bytes.Length;
		// BitConverter yields text such as "0A-FF", which becomes "0A FF".
		Trace.WriteLine((BitConverter.ToString(bytes, offset, length).Replace("-", " ")));
	}

	public static void TraceBytes(Basic.Data.ByteDataChunk chunk)
	{
		// An empty or negative-length chunk writes a blank trace line and is not dumped.
		if (chunk.Length <= 0) {
			Trace.WriteLine(string.Empty);
			return;
		}
		TraceBytes(chunk.Buffer, chunk.BeginOffset, chunk.Length);
	}

	public static void TraceBytes(Gardalor.IReferencedBytes referencedBytes)
	{
		TraceBytes(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
	}

	public static string CreateExternalPortsLogMessage(Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo> ports)
	{
		// Entries are concatenated with no separator between them, so two ports give "PortKey: 1
		// …PortKey: 2 …". An empty dictionary yields "None".
		var stringPorts = ports.Aggregate(string.Empty, (curLogMsg, port) => curLogMsg + $"PortKey: {port.Key} {port.Value}");
		if (string.IsNullOrEmpty(stringPorts))
		{
			stringPorts = "None";
		}
		return stringPorts;
	}
}
