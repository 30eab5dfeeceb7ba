// StringHelper, as 006's RTSP reply parsers name it (`StringHelper.GetFieldValue(text, key, startChars, endChars)`), is 003's
// TextParser: the same static member with the same four arguments, cutting a field's value out of a response.
global using StringHelper = TextParser;
