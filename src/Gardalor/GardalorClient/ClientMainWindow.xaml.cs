/*
 * Main client window that hosts an IClientWindowContent. On load it collapses itself and attaches
 * the content. On close it sends a ShowStatusWindowNotify carrying the assembly version through an
 * interprocess exchange, and a send failure is logged and swallowed.
 */
namespace Gardalor.GardalorClient
{
	using System;
	using System.Windows;
	using Gardalor.GUI;

	public partial class ClientMainWindow : DxHostWindow
	{
		private readonly IClientWindowContent _content;
		private readonly InterproccessEventsExchange _interproccessEventsExchange;
		
		public ClientMainWindow(IClientWindowContent content)
		{
			if (content == null)
			{
				throw new ArgumentNullException("content");
			}

			InitializeComponent();

			_content = content;
			_interproccessEventsExchange = new InterproccessEventsExchange("statuswndcexchange.bin");
			
			Closed += OnClientMainWindowClosed;
			Loaded += ClientMainWindowLoaded;
		}

		private void OnClientMainWindowClosed(object sender, EventArgs e)
		{
			try
			{
				_interproccessEventsExchange.Send(new ShowStatusWindowNotify(VersionsHelper.AssemblyVer()));
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "dpqklwpdldedweqldp2i3ei9");
			}
		}

		/// <summary>
		/// Casts the Content property, not the stored _content field, so it relies on Content
		/// holding an IClientWindowContent when called.
		/// </summary>
		public void ClientRun()
		{
			((IClientWindowContent)Content).ClientRun();
		}

		void ClientMainWindowLoaded(object sender, RoutedEventArgs e)
		{
			Visibility = Visibility.Collapsed;
			AttachContent(_content);
		}
	}
}
