// The tests reach the decoding server's internal classes (the command and frame serializers, the decoders).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Backend.Tests")]
