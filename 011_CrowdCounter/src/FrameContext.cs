/*
 * Holds one frame's image data together with its motion map.
 */
using Gardalor;
using Gardalor.Analysis;

public class FrameContext {
    public ImageData Frame;
    public MotionMap Motion;
}
