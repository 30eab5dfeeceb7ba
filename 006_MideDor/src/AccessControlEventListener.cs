/*
 * Turns JSON event lines into typed access-control events. ProcessMessage deserializes a line and
 * keeps only records whose event type names the access controller and whose major type is 5.
 * RaiseAccessControlEvent then maps the numeric sub-type, card number, verify mode and failure
 * reason into a CameraBuiltInAccessControlEvent and raises AccessControlEvent. A record with an
 * unmapped sub-type is dropped without notice, and any exception on the way is logged rather than
 * thrown.
 */
#pragma warning disable 1591

using System;
using Basic.Device.Analysts;
using Basic.Device.Analysts.AccessControl;
using Newtonsoft.Json;

internal class AccessControlEventListener
{
	/// <summary>
	/// Raised synchronously on the thread that calls ProcessMessage, so an exception thrown by a
	/// handler lands in ProcessMessage's catch and is only logged.
	/// </summary>
	public event Action<CameraBuiltInAnalystEvent> AccessControlEvent;

	public void ProcessMessage( string eventDataLine )
	{
		try
		{
			EventNotificationRecord information = JsonConvert.DeserializeObject<EventNotificationRecord>( eventDataLine );

			// Contains is an ordinal, case-sensitive substring test; a null EventType throws here
			// and ends up in the log instead of being skipped.
			if( information.EventType.Contains( "AccessControllerEvent" ) == false )
				return;

			AccessControlEventDetail alarm = information.AccessControllerEvent;

			int majorEventType = alarm.MajorEventType;

			// Any other major type is ignored before the sub-type is even looked at.
			if( majorEventType != 5 )
				return;

			RaiseAccessControlEvent( alarm );
		}
		catch( Exception exception )
		{
			Logger.Error( exception, "Error while processing access control event" );
		}
	}

	/// <summary>
	/// Sub-type codes not listed here yield None, which RaiseAccessControlEvent treats as a signal
	/// to drop the record.
	/// </summary>
	private static AccessControlEventType MapEventType( int subEventType )
	{
		switch( subEventType )
		{
			case 75:
			case 77:
				return AccessControlEventType.FaceAuthenticationPassed;
			case 76:
			case 78:
			case 79:
			case 80:
				return AccessControlEventType.FaceAuthenticationFailed;
			case 1:
				return AccessControlEventType.CardAuthenticationPassed;
			case 6:
			case 7:
			case 8:
			case 9:
				return AccessControlEventType.CardAuthenticationFailed;
			case 153:
				return AccessControlEventType.CombinedAuthenticationPassed;
			case 154:
				return AccessControlEventType.CombinedAuthenticationFailed;
		}

		return AccessControlEventType.None;
	}

	private static AccessControlCombinedAuthenticationMode MapAuthenticationMode( string combinedAuthenticationMode )
	{
		// Exact, case-sensitive match; any other mode, including null, maps to None.
		if( combinedAuthenticationMode == "faceAndCard" )
			return AccessControlCombinedAuthenticationMode.CardAndFace;

		return AccessControlCombinedAuthenticationMode.None;
	}

	/// <summary>
	/// Only called for CombinedAuthenticationFailed, which MapEventType produces solely from
	/// sub-type 154, so in practice this returns FaceTimedOut.
	/// </summary>
	private static AccessControlCombinedAuthenticationFailureReason MapFailureReason( int statusValue )
	{
		if( statusValue == 154 )
			return AccessControlCombinedAuthenticationFailureReason.FaceTimedOut;

		return AccessControlCombinedAuthenticationFailureReason.None;
	}

	/// <summary>
	/// Prefers the string employee number, then a positive numeric one: an empty EmployeeNoString
	/// with EmployeeNo 42 gives "42", and zero or a negative number gives an empty string.
	/// </summary>
	private static string GetCardNumber( AccessControlEventDetail alarm )
	{
		string cardNumber = alarm.EmployeeNoString;

		if( !string.IsNullOrEmpty( cardNumber ) )
			return cardNumber;

		int personId = alarm.EmployeeNo;

		if ( personId > 0 )
			return personId.ToString();

		return string.Empty;
	}

	private void RaiseAccessControlEvent( AccessControlEventDetail alarm )
	{
		AccessControlEventType eventType = MapEventType( alarm.SubEventType );

		if( eventType == AccessControlEventType.None )
			return;

		string cardNumber = GetCardNumber( alarm );

		string displayedName = alarm.Name;
		string readerId = alarm.CardReaderNo;
		string doorId = alarm.CardNo;

		AccessControlCombinedAuthenticationMode authenticationMode = MapAuthenticationMode( alarm.CurrentVerifyMode );

		AccessControlCombinedAuthenticationFailureReason combinedAuthenticationFailureReason = AccessControlCombinedAuthenticationFailureReason.None;

		if( eventType == AccessControlEventType.CombinedAuthenticationFailed )
			combinedAuthenticationFailureReason = MapFailureReason( alarm.SubEventType );

		CameraBuiltInAccessControlEvent accessControlEvent = new CameraBuiltInAccessControlEvent( eventType,
																									cardNumber,
																									displayedName,
																									readerId,
																									doorId,
																									authenticationMode,
																									combinedAuthenticationFailureReason );

		AccessControlEvent?.Invoke( accessControlEvent );
	}
}

#pragma warning restore 1591
