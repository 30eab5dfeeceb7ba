using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using Gardalor;

using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Helpers;

namespace MiteNo
{
	/// <summary>
	/// Event processor class. Gets an event from RusGuard controller and sends it to GalsaVel
	/// </summary>
	[PluginGUILocalizedName("Plugins.Integration.RusGuard.PluginName")]
	[PluginHasSettings()]
	[Guid("0605D2FD-CA0A-49B2-9B52-82A6A30FA1A0")]
	internal class RusGuardEventProcessor : EventProcessor
	{
		private RusGuardEventsMonitor _eventReceiver;
		private IMessageFilter _channelSettings;

		public override void Initialize(PluginSettings settings)
		{
			// we must have general settings
			if (null == settings.generalSettings)
				return;

			// Both casts throw if the host passes settings of another type; channel settings are
			// not null-checked here.
			var generalSettings = (RusGuardGeneralSettings)settings.generalSettings;
			_channelSettings = new MultipurposeMessageFilter(
				(RusGuardChannelSettings)settings.channelSpecificSettings);

			// Subscribing after receiving starts means messages raised before this line never
			// reach the handler.
			_eventReceiver = RusGuardClientSingleton.GetEventsMonitor(generalSettings,
				MiteNoDefenition.Logger);
			_eventReceiver.NewMessage += _eventReceiver_NewMessage;
		}

		// event from RusGuard is received
		private void _eventReceiver_NewMessage(object sender, CalraTec.RusGuardLogMessageArg e)
		{
			// Only messages that pass the channel filter become surveillance events; the rest are
			// dropped silently.
			var mess = e.Message;

			// verify if the channel is being processed
			if (!_channelSettings.VerifyMessage(mess))
				return;

			// send event
			var evt = new RusGuardEvent(mess);
			// The second argument is passed as false for every event raised by this processor.
			this.GenerateEvent(evt, false);
		}

		/// <summary>
		/// Shows setting widnow
		/// </summary>
		/// <param name="settings">General and channel-specific setings</param>
		/// <returns>Updated settings</returns>
		public override PluginSettings EditSettings(PluginSettings settings)
		{
			// Missing settings are replaced with defaults so the view models below never see null.
			if (null == settings.generalSettings)
			{
				settings.generalSettings = new RusGuardGeneralSettings();
			}

			if (null == settings.channelSpecificSettings)
			{
				settings.channelSpecificSettings = new RusGuardChannelSettings();
			}

			using (var vm = new RusGuardSettingsViewModel(settings, MiteNoDefenition.Logger))
			{
				// NOTE: we do not need Channel ID here. We only need Populated list of Channels
				vm.ReloadChannelSettings();

				var dlg = new SettingsWindow(vm)
				{
					Owner = AncestorHelper.FindActiveWindow()
				};

				// user pressed OK
				if (true == dlg.ShowDialog())
				{
					// Settings change only when the dialog returns true; Cancel or closing leaves
					// the values passed in.
					settings.generalSettings = vm.GeneralSettingsVm.CurrentSettings;
					settings.channelSpecificSettings = vm.ChannelSettingsLoaderVm.GetCurrentChannelSettings();
				}
			}

			return settings;
		}

		/// <summary>
		/// Deletes the processor object
		/// </summary>
		public override void Dispose()
		{
			if (null == _eventReceiver)
				return;

			// Only the handler is detached here; the receiver itself is not stopped or released.
			_eventReceiver.NewMessage -= _eventReceiver_NewMessage;
		}
	}
}
