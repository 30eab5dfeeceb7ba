// G711Decoder, as the 006 stream providers name it (`new G711Decoder(RawG711UFrame.Granularity())`, `Decode(bytes)`:
// the whole G.711 blocks gathered so far, or null), is 003's FixedBlockBuffer (Push), as the built providers under
// MideDor/ use it; Decode is added there as a forwarder to Push.
global using G711Decoder = FixedBlockBuffer;
