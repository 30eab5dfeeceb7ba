/*
 * Reads a stream of length-prefixed packets into a shared buffer, cuts out each complete packet,
 * and sends the metadata boxes they carry to every registered entry whose Tag contains the box
 * type. A box comes either whole in one packet or as fragments that are joined in a reusable
 * buffer until the closing fragment arrives. After each read the unconsumed tail is moved to the
 * front of the buffer. The reassembly position persists across reads, so a box may span many
 * reads. A periodic callback fires whenever the interval timer reports a timeout.
 */
using System;
using System.Collections.Generic;
using MetadataTransferItem = FrameCallbackEntry; // the out NewRag.cs's pair, moved to NewRag.FrameCallbackEntry.cs

public class InterleavedStreamReader3 : BufferedFrameReader3
    {
        /// <summary>
        /// Callback entries; one metadata box can reach several entries if several Tags match.
        /// </summary>
        List<MetadataTransferItem> transfers;
        /// <summary>
        /// Invoked on the interval timer; its bool result is ignored.
        /// </summary>
        Func<bool> onData;

        public InterleavedStreamReader3(System.IO.Stream stream, List<MetadataTransferItem> trnItms, Func<bool> onData)
            : base(stream)
        {
            this.transfers = trnItms;            
            this.PendingBytes = VvtkPacket.HeaderSize;
            this.onData = onData;
        }


        public void ReadPackets(System.Threading.CancellationToken cancellationToken)
        {           
            //многоразовый блок
            var vvtkPayload = new byte[this.BufferCapacity / 2];
            MetaPacket metaPacket;
            bool isStart = false;
            int payloadIndex = 0;
            int? lastCheck = null;
            int readCount = 0;
            int startVvtkPacket = 0;
            // The Read runs before cancellation is checked, so a cancel only takes effect once a
            // read returns; a zero-byte read ends the loop.
            while ((readCount = this.BaseStream.Read(buffer, BufferEnd, ReadChunkSize)) > 0 && cancellationToken.IsCancellationRequested == false)
            {
                //выставляем то что реально считали
                BufferEnd += readCount;
                // Count of bytes buffered but not yet consumed, from FrameStart to BufferEnd.
                LastReadCount = BufferEnd - FrameStart;

                if (LastReadCount < VvtkPacket.HeaderSize)
                {
                    // в буфере недостаточно данных для интерпретации
                    continue;
                }

                while (true)
                {
                    // Fewer bytes than a header remain, so the rest waits for the next read.
                    if (LastReadCount < VvtkPacket.HeaderSize)
                        break;

                    if (isStart == false)
                    {
                        // Big-endian 16-bit total packet length, header included. For example,
                        // bytes 0x01,0x2C give 300, so 300 bytes must be buffered and FrameStart
                        // then moves by 300.
                        startVvtkPacket = ((0x0000FF00 & (buffer[FrameStart] << 8)) | (0x000000FF & (buffer[FrameStart + 1])));
                        isStart = true;
                    }

                    // Keeps reading until the whole packet is buffered.
                    while (LastReadCount < startVvtkPacket)
                    {
                        // If the free tail is smaller than one chunk, the pending bytes slide to
                        // the front so the next read has room.
                        if (BufferCapacity - BufferEnd < ReadChunkSize)
                        {
                            System.Buffer.BlockCopy(buffer, FrameStart, buffer, 0, LastReadCount);
                            FrameStart = 0;
                            BufferEnd = LastReadCount;
                        }
                        EnsureCapacity(ReadChunkSize);
                        readCount = this.BaseStream.Read(buffer, BufferEnd, ReadChunkSize);
                        // End of stream with a partial packet returns at once, dropping that
                        // packet and any fragments gathered so far.
                        if (readCount <= 0)
                        {
                            return;
                        }
                        BufferEnd += readCount;
                        LastReadCount = BufferEnd - FrameStart;
                    }

                    // VvtkPacket copies its payload, so later buffer moves do not change it. A
                    // length below five bytes makes it throw InvalidDataException.
                    var vvtkPacket = new VvtkPacket(buffer, FrameStart, startVvtkPacket);
                    FrameStart += startVvtkPacket;

                    LastReadCount = BufferEnd - FrameStart;

                    switch (vvtkPacket.PacketKind)
                    {
                        // Kind 0 holds a complete box and is sent directly; kinds not listed in
                        // the switch are consumed and dropped.
                        case 0:
                            metaPacket = new MetaPacket(vvtkPacket.Payload, 0, vvtkPacket.Payload.Length);
                            foreach (var trn in this.transfers)
                            {
                                if (trn.Tag.Contains(metaPacket.BoxType))
                                {
                                    trn.FrameCallback(metaPacket.Payload);
                                }
                            }
                            break;
                        // Kinds 1 and 3 only add their payload to the reassembly buffer and send
                        // nothing.
                        case 1:
                            payloadIndex = AppendFragment(vvtkPayload, payloadIndex, vvtkPacket.Payload);
                            break;
                        // Kind 2 adds the last fragment, parses the joined bytes as one box, sends
                        // it, then resets the position for the next box.
                        case 2:
                            payloadIndex = AppendFragment(vvtkPayload, payloadIndex, vvtkPacket.Payload);
                            metaPacket = new MetaPacket(vvtkPayload, 0, payloadIndex);
                            foreach (var trn in this.transfers)
                            {
                                if (trn.Tag.Contains(metaPacket.BoxType))
                                {
                                    trn.FrameCallback(metaPacket.Payload);
                                }
                            }
                            payloadIndex = 0;
                            break;
                        case 3:
                            payloadIndex = AppendFragment(vvtkPayload, payloadIndex, vvtkPacket.Payload);
                            break;
                    }
                    isStart = false;
                }

                // Moves the leftover partial packet to offset 0 so that FrameStart and BufferEnd
                // can be rebased below.
                if (LastReadCount > 0)
                {
                    //сдвигаем остаток в начало
                    System.Buffer.BlockCopy(buffer, FrameStart, buffer, 0, LastReadCount);
                }

                //вычисляем новую точку отсчета из-за сдвига остатка в начало
                FrameStart = 0;
                BufferEnd = LastReadCount;
                EnsureCapacity(ReadChunkSize);

                // The callback fires only here, after a read, so a stalled stream never triggers
                // it.
                if (IntervalTimer.HasTimedOut(ref lastCheck, 25000d, false))
                {
                    this.onData();
                }

            }
        }

        /// <summary>
        /// Copies the fragment at index and returns the new end. For example, with a 1000-byte
        /// target, index 900 and a 150-byte fragment, it throws InvalidDataException instead of
        /// overrunning the target.
        /// </summary>
        private static int AppendFragment(byte[] target, int index, byte[] fragment)
        {
            if (fragment.Length > target.Length - index)
            {
                throw new System.IO.InvalidDataException("Fragmented payload exceeds buffer size");
            }
            System.Buffer.BlockCopy(fragment, 0, target, index, fragment.Length);
            return index + fragment.Length;
        }
    }
