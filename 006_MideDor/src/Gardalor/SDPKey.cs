// SDPKey, as 006's RTSP drivers and reply parsers name it (`SDPKey.GetFieldValue(text, key, startChars, endChars)`), is
// 003's TextParser, as StringHelper is: the same static member with the same four arguments.
global using SDPKey = TextParser;
