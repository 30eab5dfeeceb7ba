/*
 * Contract binding a drive listener to a drive id.
 */
using System;
using Gardalor.Config;

interface IDriveMediaSink
{
	void RegisterMedia(Guid driveId, DriveListener listener);
}
