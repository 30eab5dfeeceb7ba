// FieldParser, as the 006 SDP/RTSP parsers name it (`FieldParser.GetFieldValue(text, key, startChars, endChars)`), is
// 003's TextParser: the same static member with the same four arguments, cutting a field's value out of a response.
global using FieldParser = TextParser;
