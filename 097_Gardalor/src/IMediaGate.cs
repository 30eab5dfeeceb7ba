/*
 * A contract with a FrameSize acceptance check plus active, validity and closed queries.
 */
using System;

public interface IMediaGate
{
    Boolean Accept(FrameSize p0);

    bool IsActive();

    bool Validate();

    bool IsClosed();
}
