using System;

/// <summary>
/// One factor of a two-factor check (a face seen by the camera, a card shown to an Orion reader): the tracker pairs two
/// factors of different sources under the same person id or full name within a time window.
/// </summary>
internal interface VerificationFactor
{
    Guid Source { get; }

    DateTime EventTime { get; set; }

    string IdFactor { get; }

    string NameFactor { get; }
}
