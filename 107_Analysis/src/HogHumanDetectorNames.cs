// The names HogHumanDetector gives the built classes: the referenced picture over a memory manager's bytes (008's
// FrameBuffer, same constructor) and the person it finds (HumanObject, same constructor: box, weight, id, score).
global using IImageView = Gardalor.IFrameBuffer;
global using ReferencedImage = Gardalor.FrameBuffer;
global using DetectedHuman = HumanObject;
global using IClassifierHandle = System.IDisposable;
