/*
 * Reassembles H.264 frames from NAL units that each begin with a four-byte start code, unpacking
 * aggregated units (types 24, 25) and joining fragments (types 28, 29). SPS and PPS are cached and
 * joined into SpecInitData. Slice segments collect in frameBuffer until the marker flag arrives.
 * EmitFrame then concatenates them, puts SpecInitData in front of I-frames and passes the result
 * to FrameReady. P-frames are dropped until an I-frame has been emitted.
 */
using System;
using System.Collections.Generic;
using Basic.Parsing.ContentLevel.H264;

public class H264StreamParser4 {
protected Gardalor.IBytesMemoryManager MemoryManager;
public FrameReadyHandler FrameReady;

protected byte[] SpecInitData;

protected Gardalor.Frames.RawFrame[] FramePool;

/// <summary>
/// Cleared by the first emitted I-frame and set again by Reset.
/// </summary>
protected bool awaitingIFrame = true;
protected long Timestamp;
protected long FrameDuration;
protected long SequenceNumber;

protected SliceHeaderParser SliceParser = new SliceHeaderParser();

protected SliceHeaderParser SpsParser = new SliceHeaderParser();
/// <summary>
/// Counts P-frames since the last I-frame and is checked in CountPFrame.
/// </summary>
protected long GovCounter;
private int previousFrameNum;
private int sliceType;
private byte[] sps;
private byte[] pps;
private int payloadOffset;
/// <summary>
/// Adds a separate 00 00 00 01 segment before a first fragment whose header is rebuilt in place.
/// </summary>
private bool insertStartCode;
private int frameNum;
private FrameBuffer frameBuffer = new FrameBuffer();
public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);
/// <summary>
/// Cuts the buffer at each 00 00 01 and gives each unit one extra leading zero, making a four-byte
/// start code. Start codes at 0 and 6 in 10 bytes yield units of 7 and 5 bytes.
/// </summary>
public static List<byte[]> SplitNalUnits(byte[] b) {
byte[] c = { 0, 0, 1 };
var e = new List<byte[]>(4);
if (((b == null || c == null) || b.Length < 1) || c.Length < 1) return e;
var m = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(b, c, 0, b.Length);
while (m >= 0) {
if ((m + c.Length) > b.Length) break;
var p = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(b, c, m + c.Length, b.Length - m - c.Length);
if (p > 0) {
var s = new byte[p - m + 1];
s[0] = 0;
Buffer.BlockCopy(b, m, s, 1, s.Length - 1);
e.Add(s);
} else {
var x = new byte[b.Length - m + 1];
x[0] = 0;
Buffer.BlockCopy(b, m, x, 1, x.Length - 1);
e.Add(x);
}
{
m = p;
continue;
};
};
return e;
}

public H264StreamParser4() {
MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 512 * 1024 /* 512Kb */);
FramePool = new Gardalor.Frames.RawFrame[512];
}

/// <summary>
/// Clears the cached parameter sets, pending slices and slice-parser state, so P-frames are dropped
/// until the next I-frame.
/// </summary>
public void Reset() {
awaitingIFrame = true;
frameBuffer.Slices.Clear();
frameBuffer.SpecInitData = null;
sps = null;
pps = null;
SpecInitData = null;
SliceParser = new SliceHeaderParser();
}
/// <summary>
/// Takes the low five bits of the header byte: 0x67 gives 7 and 0x65 gives 5.
/// </summary>
protected int GetNalUnitType(byte[] b, int c) {
return (b[c] & 31);
}

/// <summary>
/// SPS and PPS keep their start codes here. They are stored and passed to SliceParser only if
/// SpsParser returns 0 for the joined bytes.
/// </summary>
private void BuildSpecInitData() {
byte[] b = new byte[this.sps.Length + this.pps.Length];
Buffer.BlockCopy(this.sps, 0, b, 0, this.sps.Length);
Buffer.BlockCopy(this.pps, 0, b, this.sps.Length, this.pps.Length);
if (SpsParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(b) == 0) {
this.SpecInitData = b;
frameBuffer.SpecInitData = SpecInitData;
SliceParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(SpecInitData);
};
}

protected void EmitFrame(FrameBuffer b, System.Guid c, ref long e) {
if (b.NalSliceType == -1) {
Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.NALsliceType == -1");
return;
}
if (b.SpecInitData == null) {
Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.SpecInitData == null");
return;
}
var m = SliceHeaderParser.ToFrameType(b.NalSliceType);
var p = 0;
// The size is the sum of segment lengths plus SpecInitData for I-frames, which matches the copies
// below exactly.
if (m == H264_FrameTypes.IFrame) p += b.SpecInitData.Length;
foreach (var @as in b.Slices) {
p += @as._QRn1JITz6bS1GJGCaqMtyne6d5O;
};
byte[] s;
s = null;
s = new byte[p];
var by = 0;
if (m == H264_FrameTypes.IFrame) {
Buffer.BlockCopy(b.SpecInitData, 0, s, by, b.SpecInitData.Length);
by = by + b.SpecInitData.Length;
};
foreach (var ev in b.Slices) {
Buffer.BlockCopy(ev._SbVYluzAhPf5Bi8vDxhgtOJ1LeZ, ev._8Cr5HwhgfiZZqbECiKeCX7bESs2, s, by, ev._QRn1JITz6bS1GJGCaqMtyne6d5O);
by = by + ev._QRn1JITz6bS1GJGCaqMtyne6d5O;
};
Gardalor.Frames.Video.RawH264Frame x;
x = null;
switch ((m)) {
case H264_FrameTypes.PFrame:
// Leaves x null, so no callback fires.
if (!awaitingIFrame) {
var id = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(s));
x = CountPFrame(id);
};
break;
case H264_FrameTypes.IFrame:
var gd = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(s));
x = AttachSpecInitData(gd);
awaitingIFrame = false;
break;
case H264_FrameTypes.BFrame:
throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
default:
throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
}
if (x != null) {
FrameReady(x);
}
}

/// <summary>
/// The header sits at c + 4, after the start code. m marks a frame's last unit, and p and s are
/// only passed on. Fragment handling rewrites bytes of b.
/// </summary>
public void ParseNalUnit(byte[] b, int c, int e, bool m, System.Guid p, ref long s) {
if ((b == null || e < 5) || (b.Length - c) < e) return;
payloadOffset = 0;
insertStartCode = false;
var x = GetNalUnitType(b, c + 4);
if ((x == 7 || x == 8)) {
var @as = false;
if (x == 7) {
// The cache and SpecInitData change only when the new unit differs byte for byte from the stored
// one.
if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(sps, 0, sps == null ? 0 : sps.Length, b, c, e)) {
sps = new byte[e];
Array.Copy(b, c, sps, 0, e);
@as = true;
};
} else {
if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(pps, 0, pps == null ? 0 : pps.Length, b, c, e)) {
pps = new byte[e];
Array.Copy(b, c, pps, 0, e);
@as = true;
};
};
if (@as && sps != null && pps != null) {
if (sps.Length == 0 || pps.Length == 0) return;
if (SpecInitData == null) {
BuildSpecInitData();
return;
}
BuildSpecInitData();
}
return;
}
if (!SliceParser._K3V3jG3lbAEuktv3vLvk3jSkHOf()) return;
int y;
y = 1;
if (x == 5 || x == 1) {
y = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 4, ref frameBuffer.NalSliceType, ref frameNum);
payloadOffset = 0;
} else {
if (x == 6) return;
// Types not matched here, such as 26, reach the append unchanged.
if (x == 0 || x == 2 || x == 3 || x == 4 || (x >= 9 && x <= 23)) {
Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("H.264 Предупреждение: пришел NalUnit с типом = " + x);
return;
};
if (x == 28) {
if (b.Length - c < 6) return;
// For a first fragment, the header is rebuilt from the indicator's top three bits and the fragment
// type: 0x7C and 0x85 give 0x65. Later fragments skip the start code, indicator and fragment
// header.
if ((b[c + 5] & 128) == 128) {
y = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 5, ref frameBuffer.NalSliceType, ref frameNum);
payloadOffset = 5;
b[c + 5] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
insertStartCode = true;
} else {
if ((b[c + 5] & 64) == 64) {
payloadOffset = 6;
} else {
payloadOffset = 6;
};
};
} else {
if (x == 24) {
var by = c + 5;
while (by + 1 < c + e) {
// Each unit is preceded by a big-endian 16-bit size, so 0x01 0x2C means 300. A size larger than
// the remaining bytes ends the loop.
ushort @do = (ushort) ((b[by + 1]) | (ushort) (b[by] << 8));
by += 2;
if (@do > (c + e - by)) {
break;
}
// Each unit is wrapped with a start code for the recursive call, and the marker is applied once
// after the loop.
byte[] ev = new byte[@do + 4];
ev[3] = 1;
System.Buffer.BlockCopy(b, by, ev, 4, @do);
this.ParseNalUnit(ev, 0, ev.Length, false, p, ref s);
by += @do;
};
if (m && frameBuffer.Slices.Count > 0) {
EmitFrame(frameBuffer, p, ref s);
frameBuffer.Slices.Clear();
};
return;
} else {
// Works like type 28, but two extra bytes shift the rebuilt header to c + 7 and later payloads to
// offset 8.
if (x == 29) {
if (b.Length - c < 8) return;
if ((b[c + 5] & 128) == 128) {
b[c + 7] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
y = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 7, ref frameBuffer.NalSliceType, ref frameNum);
insertStartCode = true;
payloadOffset = 7;
} else {
if ((b[c + 5] & 64) == 64) {
payloadOffset = 8;
} else {
payloadOffset = 8;
};
};
} else {
if (x == 25) {
var gd = c + 7;
while (gd + 1 < c + e) {
ushort id = (ushort) ((b[gd + 1]) | (ushort) (b[gd] << 8));
gd += 2;
if (id > (c + e - gd)) {
break;
}
byte[] @if = new byte[id + 4];
@if[3] = 1;
System.Buffer.BlockCopy(b, gd, @if, 4, id);
// The marker goes only to the last unit, when fewer than two bytes would follow it.
this.ParseNalUnit(@if, 0, @if.Length, m && gd + id + 2 > c + e, p, ref s);
gd += id;
};
return;
};
};
};
};
};
if (insertStartCode) {
frameBuffer.Slices.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
};
frameBuffer.Slices.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(b, c + payloadOffset, e - payloadOffset));
previousFrameNum = frameNum;
if (m) {
EmitFrame(frameBuffer, p, ref s);
frameBuffer.Slices.Clear();
};
}

/// <summary>
/// Emits pending slices without waiting for a marker.
/// </summary>
public void Flush(System.Guid b, ref long c) {
if (frameBuffer.Slices.Count < 1 || frameBuffer.SpecInitData == null) return;
EmitFrame(frameBuffer, b, ref c);
frameBuffer.Slices.Clear();
}

public class FrameBuffer {
public byte[] SpecInitData;

public List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment> Slices = new List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment>();

public FrameBuffer(byte[] b) {
this.SpecInitData = b;
}

public FrameBuffer() {
}

/// <summary>
/// Stays -1 until a slice header is parsed, and EmitFrame skips while it is -1.
/// </summary>
public int NalSliceType = -1;
}
protected Gardalor.Frames.Video.RawH264IFrame AttachSpecInitData(Gardalor.Frames.Video.RawH264IFrame b) {
GovCounter = 0;
b.SpecInitData = SpecInitData;
return b;
}

protected Gardalor.Frames.Video.RawH264PFrame CountPFrame(Gardalor.Frames.Video.RawH264PFrame b) {
// Counts this frame, so with a limit of 50 the 51st P-frame after an I-frame throws.
if (++GovCounter > (long)_aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength) {
throw new System.ApplicationException("Слишком большой размер GOV (более " + _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
}
return b;
}

}
