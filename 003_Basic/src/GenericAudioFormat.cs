/*
 * Declares an audio format type that adds nothing to CodecBase.
 */
using Gardalor.Frames.Sound;
using Gardalor.Config;

public class GenericAudioFormat : CodecBase
{
}
