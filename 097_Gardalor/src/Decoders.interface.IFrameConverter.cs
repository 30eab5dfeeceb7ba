/*
 * Turns a SessionBase into an IdentifiedItem.
 */
using System;

using Gardalor;

internal interface IFrameConverter
{
	IdentifiedItem Convert(SessionBase session);
}
