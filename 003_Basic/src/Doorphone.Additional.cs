/*
 * Tracks one doorphone call's ringing state and turns integer user-action codes into events.
 * StartRinging records the tick count and raises Ringing. HandleUserAction range-checks a code and
 * dispatches it, while CheckTimeout must be called repeatedly by the owner to end an unanswered
 * call after 60 seconds. Every end path goes through Stop, which clears both flags and raises
 * CallEnded.
 */
using System;
using Basic.Device.Doorphone;
using CallState = System.Int32;

public class UserActionController
{
		private readonly ITimeoutChecker _timeManager;
		private volatile int _startTime;
		private volatile bool _ringing;
		private volatile bool _isCallBeingAccepted;



		public UserActionController()
			: this(new TickTimeoutChecker())
		{
		}

		internal UserActionController(ITimeoutChecker timeManager)
		{
			_timeManager = timeManager;
		}

		#region События/Events

		public event Action Ringing;

		public event Action CallEnded;

		public event Action DoorUnlocked;

		#endregion

		#region Методы/Methods

		public void StartRinging()
		{
			_startTime = Environment.TickCount; // для таймаута
			_ringing = true;
			Ringing?.Invoke();
		}

		/// <summary>
		/// Returns false only for codes outside CallAccepted..CallFinished; a code in range sent
		/// while not ringing throws from InterpretAction instead of returning false.
		/// </summary>
		public bool HandleUserAction(CallState action)
		{
			var enumAction = (DoorphoneUserAction) action;
	
			if (enumAction < DoorphoneUserAction.CallAccepted || enumAction > DoorphoneUserAction.CallFinished)
				return false; // с вызывающей стороны неверный код

			InterpretAction(enumAction);

			return true;
		}

		public void CheckTimeout()
		{
			if (!_ringing || _isCallBeingAccepted) // если не звонит или это уже принятый звонок
				return;

			// Elapsed time is measured from the tick count saved in StartRinging, so calling
			// StartRinging again restarts the 60 000 ms window.
			if (_timeManager.IsTimedOut(_startTime, 60 * 1000 /*60 сек*/)) // в любом случае закончим звонок
				Stop();
		}

		private void InterpretAction(DoorphoneUserAction action)
		{
			if (!_ringing)
				throw new InvalidOperationException("Cannot control doorphone while it is not ringing.");

			switch (action)
			{
				case DoorphoneUserAction.CallAccepted:
					_isCallBeingAccepted = true;

					break;
				case DoorphoneUserAction.DoorUnlocked:
					DoorUnlocked?.Invoke();

					break;
				case DoorphoneUserAction.CallDeclined:
				case DoorphoneUserAction.CallFinished:
					Stop();

					break;
			}
		}


		private void Stop()
		{
			_ringing = false;
			_isCallBeingAccepted = false;

			CallEnded?.Invoke();
		}

		#endregion
}
