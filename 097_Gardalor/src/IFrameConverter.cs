/*
 * A contract that turns a Command into a CommandResult through a single Convert call.
 */
using System;
using Gardalor;

using Gardalor.DecodingSystem;

internal interface IFrameConverter
{
    CommandResult Convert(Command p0);
}
