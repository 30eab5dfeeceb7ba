// TextUtils, as the 006 drivers name it (GetFieldValue/ExtractValue(text, key, start chars, end chars): a header's or an SDP's
// field), is 003's TextParser, which does that extraction.
global using TextUtils = TextParser;
