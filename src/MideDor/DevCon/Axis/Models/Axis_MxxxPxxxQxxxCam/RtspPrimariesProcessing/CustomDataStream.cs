/*
 * Plays an archive stream whose path comes from a CameraIdentity built once in the constructor.
 * Every received chunk goes to FrameDispatcher with this stream's FrameHandler.
 */
using System.Collections.Generic;

using Basic.Data;
using Basic.Exceptions;
using Basic.Helpers;
using Basic.Storage;
using Basic.Protocols.RtspRtp.Rtsp;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.RtspPrimariesProcessing
{
	public class CustomDataStream : ArchivePlaybackStreamBase
	{
		private readonly CameraIdentity cameraIdentity;

		public CustomDataStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
		{
			this.cameraIdentity = new CameraIdentity(conParams, subParams);
		}

		protected override string GetStreamPath()
		{
			return this.cameraIdentity.GetStreamPath();
		}

		/// <summary>
		/// The content type and headers are ignored, so every chunk takes the same dispatch path.
		/// </summary>
		protected override void OnChunkReceived(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
		{
			FrameDispatcher.Dispatch(chunk, true, this.FrameHandler);
		}
	}
}
