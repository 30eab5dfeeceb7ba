// StreamHelper, as the 006 drivers name it (ReadExactly(stream, buffer, offset, count), WriteBytes: a packet read whole
// from or written to a camera's stream), is 003's built StreamExtensions (StreamExtensions.2.cs), whose ReadFully is
// ReadExactly (the same arguments; the callers renamed, as part of the Sprut driver did).
global using StreamHelper = StreamExtensions;
