/*
 * Holds the auth info, smart assistant user id and face recognition module name of one person
 * subscription; equality and hashing depend on the user id alone.
 */
using System;
using Gardalor;

internal class PersonSubscriptionKey
{
	private readonly AuthInfo _authInfo;
	private readonly Guid _smartAssistantUserId;
	private readonly string _faceRecognitionModuleName;

	public PersonSubscriptionKey(AuthInfo authInfo, Guid smartAssistantUserId, string faceRecognitionModuleName)
	{
		_authInfo = authInfo;
		_smartAssistantUserId = smartAssistantUserId;
		_faceRecognitionModuleName = faceRecognitionModuleName;
	}

	public AuthInfo AuthInfo => _authInfo;
	public Guid SmartAssistantUserId => _smartAssistantUserId;
	public string FaceRecognitionModuleName => _faceRecognitionModuleName;

	public override bool Equals(object obj)
	{
		return obj is PersonSubscriptionKey info && Equals(info);
	}

	public override int GetHashCode()
	{
		return _smartAssistantUserId.GetHashCode();
	}

	/// <summary>
	/// Keys with the same user id but different auth info or module name compare equal, so a
	/// hash-based collection keeps only one of them.
	/// </summary>
	private bool Equals(PersonSubscriptionKey info)
	{
		return _smartAssistantUserId.Equals(info._smartAssistantUserId);
	}
}
