/*
 * Wraps a face-recognition result as a verification factor whose id and name serve as string
 * lookup keys; only the event time can change after construction.
 */
using System;

internal class FaceVerificationFactor : VerificationFactor
{
    private readonly string _firstName;

    private readonly string _middleName;

    private readonly string _lastName;
    
    private readonly Guid _sourceType;

    private DateTime _eventTime;

    private readonly int _idFactor;

    public FaceVerificationFactor(Guid sourceType, DateTime eventTime, string firstName, string middleName,
        string lastName, int idFactor)
    {
        _lastName = lastName;
        _middleName = middleName;
        _firstName = firstName;
        _sourceType = sourceType;
        EventTime = eventTime;
        _idFactor = idFactor;
    }
    
    public Guid Source => _sourceType;

    public DateTime EventTime
    {
        get => _eventTime;
        set => _eventTime = value;
    }

    public int PersonId => _idFactor;

    public string IdFactor => $"{PersonId}";

    /// <summary>
    /// The order is last, first, middle with single spaces, so an empty part still leaves its
    /// space: last A, first B and empty middle give "A B ".
    /// </summary>
    public string NameFactor => $"{_lastName} {_firstName} {_middleName}";
}
