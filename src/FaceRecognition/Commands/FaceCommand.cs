/*
 * Serializable abstract base with no members; only subclasses can create instances through its
 * protected constructor.
 */
using System;
using Gardalor.RealTimeFrameProviding;

namespace FaceRecognition.Commands
{
	[Serializable]
	[GardalorSerializable]
	public abstract class FaceCommand
	{
	    protected FaceCommand()
	    {
	    }
	}
}
