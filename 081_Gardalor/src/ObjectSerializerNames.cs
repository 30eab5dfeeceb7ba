// The web-socket frame serializer's (RawFrameSerializer.cs) and the analytics pipe's object serializer is the common
// BinarySerializer (a stream, the object, a binder); a frame's bytes held as an array are ByteArrayReference.
global using ObjectSerializer = BinarySerializer;
global using ReferencedBytesAdapter = Gardalor.ByteArrayReference;
