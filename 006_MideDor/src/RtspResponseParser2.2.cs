/*
 * Parses an RTSP server's DESCRIBE and SETUP responses and stores what it finds in the state of
 * RtspParserBase. ParseDescribe replaces line breaks with '%' and reads the video section's
 * payload type, track id, control URL and optional hex config. It then reads the audio and
 * metadata sections only when RequestedStreamType asks for them and sets StreamFlags and
 * DetectedStreamType. The three SETUP parsers each read the session, interleaved channel and port
 * values for one stream from the Transport text, falling back from "interleaved" to "client_port".
 */
using System;

public class RtspResponseParser2 : RtspParserBase
{
/// <summary>
/// Bytes decoded from the video "config" hex string when HasConfig is set; ParseDescribe replaces
/// the array on each successful decode.
/// </summary>
public byte[] ConfigData;
public RtspResponseParser2()
{
//empty contructor
}
public override bool ParseDescribe(string b, bool c)
{
string e = (string)b.Clone();
// CR and LF both become '%', so '%' serves as the single end-of-line delimiter in every later
// lookup; "\r\n" turns into "%%".
e = e.Replace("\r", "%");
e = e.Replace("\n", "%");
string f;
string m;
string p;
string s = ConfigParser.ExtractValue(e, "Content-Base", new char[]{':',' '}, new char[]{'%'}).Trim();
if(!string.IsNullOrEmpty(s)){

ContentBase = s;
}
// Allows one optional whitespace character on each side of '=' in the video media line.
System.Text.RegularExpressions.Regex x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
System.Text.RegularExpressions.Match y = x.Match(e);
// With no end delimiters, this call cuts e down to the text that follows the video media line, so
// the later lookups start in the video section.
e = ConfigParser.ExtractValue(e, y.Value, new char[]{' '}, new char[]{});
PayloadTypeText = ConfigParser.ExtractValue(e, "0", new char[]{' '}, new char[]{' '});
// The payload type is the token after "RTP/AVP "; a missing one fails the parse, and a non-numeric
// one makes Int32.Parse throw.
f = ConfigParser.ExtractValue(e, "RTP/AVP", new char[]{' '}, new char[]{'%','?',' '});
if(!String.IsNullOrEmpty(f)){
VideoPayloadType = Int32.Parse(f);
}
 else{
return false;
}
if(IncludeTrackId){
// Builds "track" plus whatever follows "trac" and 'k'; when nothing follows, the id stays exactly
// "track" and the check below falls back to a "videoID=" form.
VideoTrackId = "track" + ConfigParser.ExtractValue(e, "trac", new char[]{'k'}, new char[]{'%','?'});
if(VideoTrackId == "track"){
VideoTrackId = "videoID=" + ConfigParser.ExtractValue(e, "videoID", new char[]{'='}, new char[]{'%','?'});
}
}
VideoControlUrl = ConfigParser.ExtractValue(e, "control", new char[]{':'}, new char[]{'%'});
// A control value without "rtsp" in it is replaced with an empty string.
VideoControlUrl = (VideoControlUrl.Contains("rtsp") == true) ? VideoControlUrl : "";
if(HasConfig){
// The hex value runs until any of ';', '%', '.', ',', space or tab; with HasConfig set, an empty
// value fails the whole parse.
string @as = ConfigParser.ExtractValue(e, "config", new char[]{'='}, new char[]{';','%','.',',',' ','\t'});
if(@as == string.Empty){
return false;
}
// Upper-casing lets the switch below handle lowercase hex digits too.
@as = @as.ToUpper();
byte[] by = new byte[@as.Length];
byte[] @do;
for(int @try = 0; @try < @as.Length; @try++){

// Maps each hex digit to its nibble value; any other character leaves that entry at 0.
switch (@as.Substring(@try,1)) {
case "0":
by[@try] = 0;
break;
case "1":
by[@try] = 1;
break;
case "2":
by[@try] = 2;
break;
case "3":
by[@try] = 3;
break;
case "4":
by[@try] = 4;
break;
case "5":
by[@try] = 5;
break;
case "6":
by[@try] = 6;
break;
case "7":
by[@try] = 7;
break;
case "8":
by[@try] = 8;
break;
case "9":
by[@try] = 9;
break;
case "A":
by[@try] = 10;
break;
case "B":
by[@try] = 11;
break;
case "C":
by[@try] = 12;
break;
case "D":
by[@try] = 13;
break;
case "E":
by[@try] = 14;
break;
case "F":
by[@try] = 15;
break;
}
}
// The output holds at least 29 bytes, and entries past the decoded pairs stay zero. An odd final
// nibble is dropped.
@do = new byte[Math.Max(29,by.Length / 2)];
for(int @if = 0; @if < Math.Min((int)(by.Length / 2),@do.Length); @if++){

// Pairs nibbles high-first: "1A2B" gives nibbles 1,10,2,11, so bytes 1*16+10=26 and 2*16+11=43.
// The largest value, 15*16+15=255, still fits in a byte.
@do[@if] = (byte)((System.Byte)(by[@if * 2] * 16) + (System.Byte)by[(@if * 2) + 1]);
}
ConfigData = @do;
}
// Only HasVideo is set here; audio and metadata flags are filled in by the branches that follow.
StreamFlags.Reset();
StreamFlags.HasVideo = true;
// The audio section is read only when the requested type includes audio; otherwise HasAudio is
// cleared.
if((RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.AudioOnly) || (RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndAudio) || (RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)){

x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
y = x.Match(e);
if(!string.IsNullOrEmpty(y.Value)){

// From here on, e starts at the audio media line, which the metadata branch below also relies on.
e = ConfigParser.ExtractValue(e, y.Value, new char[]{' '}, new char[]{});
m = ConfigParser.ExtractValue(e, "RTP/AVP", new char[]{' '}, new char[]{'%','?',' '});
if(!String.IsNullOrEmpty(m)){
AudioPayloadType = Int32.Parse(m);
if(IncludeTrackId){
AudioTrackId = "track" + ConfigParser.ExtractValue(e, "trac", new char[]{'k'}, new char[]{'%','?'});
if(AudioTrackId == "track"){
AudioTrackId = "audioID=" + ConfigParser.ExtractValue(e, "audioID", new char[]{'='}, new char[]{'%','?'});
}
}
AudioControlUrl = ConfigParser.ExtractValue(e, "control", new char[]{':'}, new char[]{'%'});
AudioControlUrl = (AudioControlUrl.Contains("rtsp") == true) ? AudioControlUrl : "";
// Codec names are matched in lowercase, and the checks run in order, so the first substring match
// wins.
string @in = e.ToLower();
string @is = ConfigParser.ExtractValue(@in, "rtpmap", new char[]{' '}, new char[]{'/'});
System.IO.MemoryStream on = new System.IO.MemoryStream();
System.IO.BinaryWriter @or = new System.IO.BinaryWriter(on);
string ri = string.Empty;
if(@is.Contains("mpeg")){
ri = Basic.Deprecated.EncodingFormats.MpegAudioLayer3.ToString();
string @add = ConfigParser.ExtractValue(@in, "mode", new char[]{';'}, new char[]{'%'});
// AudioConfigBytes layout is a 4-byte little-endian length from BinaryWriter, then the UTF-8 codec
// name, then an optional parameter string with no length prefix.
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
// For MPEG audio, the text after "mode" and ';' up to the line end is appended after the name.
@or.Write(System.Text.Encoding.UTF8.GetBytes(@add));
}
else if(@is.Contains("726")){
ri = Basic.Deprecated.EncodingFormats.ADPCM.ToString();
// For "726", the text after "726-" up to '/' is appended as the parameter.
string cmd = ConfigParser.ExtractValue(@in, "726", new char[]{'-'}, new char[]{'/'});
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
@or.Write(System.Text.Encoding.UTF8.GetBytes(cmd));
}
else if(@is.Contains("amr")){
ri = Basic.Deprecated.EncodingFormats.AMR_NarrowBand.ToString();
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
}
else if(@is.Contains("g7231")){
ri = Basic.Deprecated.EncodingFormats.G723.ToString();
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
}
else if(@is.Contains("pcma")){
ri = Basic.Deprecated.EncodingFormats.G711_ALaw.ToString();
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
}
else if(@is.Contains("pcmu")){
ri = Basic.Deprecated.EncodingFormats.G711_ULaw.ToString();
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
}
else {
// An unknown codec is logged and recorded under the nl format so the audio config is still
// written.
Logger.Error("LtvGorizont не поддерживает тип кодека " + @is);
ri = Basic.Deprecated.EncodingFormats.nl.ToString();
@or.Write(ri.Length);
@or.Write(System.Text.Encoding.UTF8.GetBytes(ri));
}
// Copies everything the writer produced, from the start of the stream.
AudioConfigBytes = new byte[(int)on.Length];
on.Seek(0L,System.IO.SeekOrigin.Begin);
on.Read(AudioConfigBytes,0,(int)on.Length);
@or.Close();
on.Close();
StreamFlags.HasAudio = true;
}
 else{

StreamFlags.HasAudio = false;
Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
}
}
 else{

StreamFlags.HasAudio = false;
Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
}
}
if((RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.MetadataOnly) || (RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata) || (RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)){
x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
y = x.Match(e);
// The parse skips past the audio media line and then to the next "m=" line, which is taken as the
// metadata section.
e = ConfigParser.ExtractValue(e, y.Value, new char[]{' '}, new char[]{});
e = ConfigParser.ExtractValue(e, "m=", new char[]{' '}, new char[]{});
p = ConfigParser.ExtractValue(e, "RTP/AVP", new char[]{' '}, new char[]{'%','?',' '});
if(!String.IsNullOrEmpty(p)){
MetadataPayloadType = Int32.Parse(p);
if(IncludeTrackId){
MetadataTrackId = "track" + ConfigParser.ExtractValue(e, "trac", new char[]{'k'}, new char[]{'%','?'});
}
MetadataControlUrl = ConfigParser.ExtractValue(e, "control", new char[]{':'}, new char[]{'%'});
MetadataControlUrl = (MetadataControlUrl.Contains("rtsp") == true) ? MetadataControlUrl : "";
StreamFlags.HasMetadata = true;
}
 else{

StreamFlags.HasMetadata = false;
Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
}
}
// VideoOnly clears both flags even if an earlier branch set them.
if(RequestedStreamType == MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoOnly){
StreamFlags.HasAudio = false;
StreamFlags.HasMetadata = false;
}
// Maps the three flags to a stream type; video absent with both audio and metadata present matches
// no case and leaves DetectedStreamType unchanged.
if(StreamFlags.HasVideo && StreamFlags.HasAudio && StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
}
else if(StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
}
else if(StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
}
else if(StreamFlags.HasVideo && !StreamFlags.HasAudio && !StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.VideoOnly;
}
else if(!StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.MetadataOnly;
}
else if(!StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata){
DetectedStreamType = MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType.AudioOnly;
}
return true;
}

public override bool ParseVideoSetup(string b, bool c)
{
// A missing timeout defaults to 15.
string e = ConfigParser.ExtractValue(b, "timeout", new char[]{'='}, new char[]{});
if(string.IsNullOrEmpty(e)){
SessionTimeout = 15;
}
 else{
SessionTimeout = Int32.Parse(e);
}
// The session id ends at ';' or a line break, so a trailing ";timeout=60" is not part of it.
SessionId = ConfigParser.ExtractValue(b, "Session", new char[]{':'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(SessionId)){
return false;
}
// "interleaved=0-1" gives start "0" and end "1"; without interleaved, "client_port=5000-5001"
// supplies "5000" and "5001". Having neither fails the parse.
SessionInterleavedStart = ConfigParser.ExtractValue(b, "interleaved", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(SessionInterleavedStart)){
SessionInterleavedStart = ConfigParser.ExtractValue(b, "client_port", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(SessionInterleavedStart)){
return false;
}
}
SessionInterleavedEnd = ConfigParser.ExtractValue(b, "interleaved", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(SessionInterleavedEnd)){
SessionInterleavedEnd = ConfigParser.ExtractValue(b, "client_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(SessionInterleavedEnd)){
return false;
}
}
// Port fields are optional: each is parsed only when present, and an existing value is left
// unchanged when it is absent.
string f = ConfigParser.ExtractValue(b, "client_port", new char[]{'='}, new char[]{'-'});
if(!String.IsNullOrEmpty(f)){
ClientRtpPort = Int32.Parse(f);
}
f = ConfigParser.ExtractValue(b, "client_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(!String.IsNullOrEmpty(f)){
ClientRtcpPort = Int32.Parse(f);
}
f = ConfigParser.ExtractValue(b, "server_port", new char[]{'='}, new char[]{'-'});
if(!String.IsNullOrEmpty(f)){
ServerRtpPort = Int32.Parse(f);
}
f = ConfigParser.ExtractValue(b, "server_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(!String.IsNullOrEmpty(f)){
ServerRtcpPort = Int32.Parse(f);
}
return true;
}
public override bool ParseAudioSetup(string b, bool c)
{
// Same interleaved-then-client_port lookup as ParseVideoSetup, but stored in the audio channel
// fields; no session or timeout is read here.
RtpChannelRange = ConfigParser.ExtractValue(b, "interleaved", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(RtpChannelRange)){
RtpChannelRange = ConfigParser.ExtractValue(b, "client_port", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(RtpChannelRange)){
return false;
}
}
RtcpChannelRange = ConfigParser.ExtractValue(b, "interleaved", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(RtcpChannelRange)){
RtcpChannelRange = ConfigParser.ExtractValue(b, "client_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(RtcpChannelRange)){
return false;
}
}
string e = ConfigParser.ExtractValue(b, "client_port", new char[]{'='}, new char[]{'-'});
if(!String.IsNullOrEmpty(e)){
ChannelClientRtp =Int32.Parse(e);
}
e = ConfigParser.ExtractValue(b, "client_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(!String.IsNullOrEmpty(e)){
ChannelClientRtcp = Int32.Parse(e);
}
e = ConfigParser.ExtractValue(b, "server_port", new char[]{'='}, new char[]{'-'});
if(!String.IsNullOrEmpty(e)){
ChannelServerRtp  =Int32.Parse(e);
}
e = ConfigParser.ExtractValue(b, "server_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(!String.IsNullOrEmpty(e)){
ChannelServerRtcp = Int32.Parse(e);
}
return true;
}
public override bool ParseMetadataSetup(string b, bool c)
{
// Only the channel range is read for metadata; ports are not parsed, and a missing range in both
// forms returns false.
InterleavedChannelStart = ConfigParser.ExtractValue(b, "interleaved", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(InterleavedChannelStart)){
InterleavedChannelStart = ConfigParser.ExtractValue(b, "client_port", new char[]{'='}, new char[]{'-'});
if(string.IsNullOrEmpty(InterleavedChannelStart)){
return false;
}
}
InterleavedChannelEnd = ConfigParser.ExtractValue(b, "interleaved", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(InterleavedChannelEnd)){
InterleavedChannelEnd = ConfigParser.ExtractValue(b, "client_port", new char[]{'-'}, new char[]{';','\n','\r'});
if(string.IsNullOrEmpty(InterleavedChannelEnd)){
return false;
}
}
return true;
}
}
