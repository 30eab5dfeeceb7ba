/*
 * Converts sound frames to one fixed output encoding, using a converter made by the decoding
 * service. Frames already in that encoding are copied. Other frames are converted and given ids
 * from this instance's own sequence. A lock serializes calls, and Dispose releases the converter.
 */
using System;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

internal class SoundTranscoder : IDisposable
{
	private readonly FrameEncodingFormats _outputEncodingFormat;

	private readonly ISoundConverter _frameDecoder;

	private int _frameNumber;

	private readonly object _syncRoot = new object();

	private readonly Guid _sequenceId = Guid.NewGuid();

	public SoundTranscoder(FrameEncodingFormats outputEncodingFormats, FrameDecodingService frameDecodingService)
	{
		if (frameDecodingService == null) throw new System.ArgumentNullException("frameDecodingService");
		// Only sound formats are accepted; video, picture and Unknown outputs are rejected.
		if (FrameFormatHelper.IsVideoFormat(outputEncodingFormats) ||
			FrameFormatHelper.IsPictureFormat(outputEncodingFormats) ||
			outputEncodingFormats == FrameEncodingFormats.Unknown)
		{
			throw new System.ArgumentOutOfRangeException("outputEncodingFormats");
		}
		this._frameDecoder = frameDecodingService.CreateSoundConverter();
		this._outputEncodingFormat = outputEncodingFormats;
	}

	public FrameRef CreateConvertedFrame(FrameRef frameRef)
	{
		FrameRef result;
		// The lock keeps frame numbers unique and consecutive when several threads convert at
		// once.
		lock (this._syncRoot)
		{
			if (frameRef.FrameWrapper.EncodingFormat == this._outputEncodingFormat)
			{
				result = frameRef.GetCopy();
			}
			else
			{
				IReferencedBytes value = this._frameDecoder.ConvertSoundFragment(frameRef, this._outputEncodingFormat);
				if (value == null)
				{
					throw new GardalorException("Error when transcoing Sound");
				}
				RawFrameWrapper rawFrameWrapper = RawFrameWrapper.CreateFromRawFrame(new RawG711UFrame(value));
				FrameId frameId = default(FrameId);
				frameId.SeqId = this._sequenceId;
				// Numbering starts at 0, and only converted frames use up a number.
				frameId.NumInSeq = this._frameNumber++;
				rawFrameWrapper.Id = frameId;
				result = new FrameRef(rawFrameWrapper, frameRef.SrcId);
			}
		}
		return result;
	}

	public void Dispose()
	{
		try
		{
			// The as-cast yields null when the converter is not IDisposable, and a using block on
			// null does nothing.
			using (this._frameDecoder as IDisposable)
			{
			}
		}
		catch (System.Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "SoundTranscoder->Dispose");
		}
	}
}
