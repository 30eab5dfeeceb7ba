/*
 * KeepAliveManager keeps a set of enabled channel IDs behind a one-slot semaphore. The first
 * enabled channel starts the assistant client and a timer that calls StartAsync again every 50
 * seconds, and removing the last channel stops that timer. An extension method reads the
 * TextAttribute on a SmartAssistantMethod enum member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;

using MessengerBotIntegration.SmartAssistant;



public class KeepAliveManager : IService , IChannelSubscriptionService
{
	private const int KeepAliveInterval = 50000;

	private readonly ISmartAssistantClient _client;

	private readonly HashSet<Guid> _activeChannels = new HashSet<Guid> ();

	private readonly Timer _timer = new Timer (KeepAliveInterval);

	private readonly SemaphoreSlim _lock = new SemaphoreSlim (1, 1);

	public KeepAliveManager (ISmartAssistantClient client)
	{
		_client = client;
		_timer.Elapsed += OnTimerElapsed;
	}



	public async Task EnableChannelAsync (Guid channelId) 
	{
		await _lock.WaitAsync ();
		
		try
		{
			_activeChannels.Add (channelId);

			// Count is 1 after the first channel joins an empty set, and also when the only
			// channel already in the set is enabled again, which starts the client again.
			if (_activeChannels.Count == 1)
			{
				await _client.StartAsync ();

				// Stopping before starting resets the interval, so the first keep-alive comes a
				// full 50 seconds after this start.
				_timer.Stop ();
				_timer.Start ();
			}
		} 
		finally 
		{
			_lock.Release ();
		}
	}



	public async Task DisableChannelAsync (Guid channelId) 
	{
		await _lock.WaitAsync ();
		
		try 
		{
			_activeChannels.Remove (channelId); 

			// Only the timer stops and the client is not touched; removing an unknown ID changes
			// nothing.
			if (_activeChannels.Count == 0)
				_timer.Stop ();
		}
		finally 
		{
			_lock.Release ();
		}
	}



	private async Task KeepAliveAsync () 
	{
		try
		{
			await _client.StartAsync ();
		}
		catch (Exception)
		{
			// A failed restart is retried on the next timer tick.
		}
	}

	/// <summary>
	/// Timer callback runs on a thread-pool thread without taking _lock, so a restart can overlap
	/// Enable or Disable; a failed StartAsync is caught in KeepAliveAsync, so nothing escapes this
	/// async void handler.
	/// </summary>
	private async void OnTimerElapsed (Object sender, ElapsedEventArgs e) => await KeepAliveAsync ();
}



internal sealed class TextAttribute : Attribute 
{
	private readonly String _text;

	public TextAttribute (String text) => _text = text;

	public String Text => _text;
}



internal static class SmartAssistantMethodExtensions 
{
	internal static TextAttribute GetTextAttribute (this SmartAssistantMethod method) 
	{
		// Finds the enum member's field by its name and takes the first TextAttribute declared on
		// it.
		var attribute = method
			.GetType ()
			.GetField (method.ToString ())
			.GetCustomAttributes (typeof (TextAttribute), false)
			.OfType<TextAttribute> ()
			.FirstOrDefault ();

		return attribute == null ? throw new NotImplementedException (String.Format ("{0} не содержит необходимого атрибута. (2BBFB346-EC69-4F9D-882E-BC183B02B968)", method)) : attribute;
	}
}
