/*
 * Holds process-wide settings and shared state for the monitoring agent in static members: the
 * listening port, the media server address and login, the SNMP trap target and interval, the mail
 * and SMS notification switches and settings, the testing intervals, and per-channel testers and
 * states keyed by Guid. Because every member is static, all callers in the process share one copy,
 * and a write through any setter is seen by every later reader. These accessors do no locking or
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using Gardalor.Monitoring;
using MacroscopSDK;
using MonitoringCommon.Snmp;

namespace Gardalor.MonitoringServer
{
    using ChannelInfo = Gardalor.Monitoring.ChannelInfo;
   internal static partial class AgentMain
	{
		public const string SettingsFileName = "MonitoringSettings.xml";
		private static int port;

       
		private static string snmpIP;
		private static int snmpPort;

		/// <summary>
		/// Only a getter is exposed, so outside code can read the port but only AgentMain itself
		/// can assign it.
		/// </summary>
		public static int Port => port;


		/// <summary>
		/// The setter swaps the whole dictionary reference, so code still holding the previous
		/// dictionary keeps seeing its old entries rather than the new ones.
		/// </summary>
		internal static Dictionary<Guid, InfoChannelTester> ChannelInfoTesters
		{
			get { return channelInfoTesters; }
			set { channelInfoTesters = value; }
		}

		/// <summary>
		/// ChannelInfo here means Gardalor.Monitoring.ChannelInfo through the using alias inside
		/// the namespace. Replacing the dictionary behaves the same way as for the testers above.
		/// </summary>
		public static Dictionary<Guid, ChannelInfo> ChannelStates
		{
			get { return channelStates; }
			set { channelStates = value; }
		}

		private static EmailSender _emailSender;
		private static string mcServerIp;
		private static string serverLogin;
		private static string serverPass;
		private static IMcLogger logger;
		private static IMcLogger appLogger;
		private static MonitoringServerBuilder _builder;

		public static bool IsDecoding
		{
			get { return isDecoding; }
			set { isDecoding = value; }
		}

		public static int LocalTestingInterval
		{
			get { return localTestingInterval; }
			set { localTestingInterval = value; }
		}

		public static int GlobalTestingInterval
		{
			get { return globalTestingInterval; }
			set { globalTestingInterval = value; }
		}

		public static bool SnmpTrap
		{
			get { return snmpTrap; }
			set { snmpTrap = value; }
		}

		public static string SnmpIP
		{
			get { return snmpIP; }
			set { snmpIP = value; }
		}

		public static int SnmpPort
		{
			get { return snmpPort; }
			set { snmpPort = value; }
		}

		public static int SnmpInterval
		{
			get { return snmpInterval; }
			set { snmpInterval = value; }
		}

		public static bool MailSending
		{
			get { return mailSending; }
			set { mailSending = value; }
		}

		public static EmailSender EmailSender
		{
			get { return _emailSender; }
			set { _emailSender = value; }
		}

		public static int SmtpInterval
		{
			get { return smtpInterval; }
			set { smtpInterval = value; }
		}

		public static string MailBody
		{
			get { return mailBody; }
			set { mailBody = value; }
		}

		public static bool SmsSending
		{
			get { return smsSending; }
			set { smsSending = value; }
		}

		public static MonitoringSmsSettings SmsSettings
		{
			get { return smsSettings; }
			set { smsSettings = value; }
		}

		/// <summary>
		/// Read-only from outside, like Port; the value can only be assigned within AgentMain.
		/// </summary>
		public static string McServerIp => mcServerIp;

		public static string ServerLogin
		{
			get { return serverLogin; }
			set { serverLogin = value; }
		}

		public static string ServerPass
		{
			get { return serverPass; }
			set { serverPass = value; }
		}
	}

}
