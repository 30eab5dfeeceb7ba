/*
 * Defines the datagram format exchanged with the COM server and converts it to and from bytes. An
 * OrionDatagram holds an opcode, a source IPv4 address and up to four OrionEventPacket entries,
 * each with a camera id, an event type and a timestamp. ToArray writes a 20-byte header, then 544
 * bytes per packet, into a fixed 2196-byte buffer. OrionDatagramFromArray reads the same layout
 * back, skipping the reserved fields and the parameter area.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;

namespace Gardalor.OrionCOMPacket
{
    /// <summary>
    /// Numeric values start at 0 for NOP and follow declaration order.
    /// </summary>
    public enum OrionEventOpcode
    {
        [Description("Пакет неактивен")]
        NOP,
        [Description("АРМ - клиент запущен")]
        ClientStarted,
        [Description("АРМ - клиент работает")]
        ClientSendsHeartbeat,
        [Description("АРМ - клиент закрывается")]
        ClientIsClosing,
        [Description("Внешняя система для подтверждения готовности")]
        EventIsProcessed,
        [Description("Событие от внешней системы")]
        NewEvent,
        [Description("Подтверждение события от внешней системы")]
        ConfirmNewEvent,
    }

    /// <summary>
    /// Each value is a single bit, so several camera events can be combined in one value.
    /// </summary>
    [Flags]
    public enum OrionCameraEventFlags
    {
        [Description("Нет события")]
        NOP = 0x0000,
        [Description("Подключить")]
        CAMERA_CONNECT = 0x0001,
        [Description("Отключить")]
        CAMERA_DISCONNECT = 0x0002,
        [Description("Начало записи")]
        CAMERA_RECORD_START = 0x0004,
        [Description("Окончание записи")]
        CAMERA_RECORD_END = 0x0008,
        [Description("Открыть видео")]
        CAMERA_SHOW = 0x0010,
        [Description("Закрыть видео")]
        CAMERA_CLOSE = 0x0020
    }

    public class OrionDatagram
    {
        /// <summary>
        /// Written into every header by ToArray; OrionDatagramFromArray reads this field but does
        /// not check it.
        /// </summary>
        private const int macroscopSignature = 0x4d; // 77
        /// <summary>
        /// Together with the factors 4 and 65 in ToArray, this sizes the skipped parameter area at
        /// 2 * 4 * 65 = 520 bytes per packet.
        /// </summary>
        private const int maxParamsPerPackets = 2;
        private const int maxPacketsPerDatagram = 4;
        private const int maxDatagramSize = 10240;

        private OrionOpcode opcode;
        private IPAddress sourceAddr;
        private List<OrionEventPacket> eventPackets = new List<OrionEventPacket>();

        /// <summary>
        /// Used only by OrionDatagramFromArray, which sets the fields directly.
        /// </summary>
        private OrionDatagram() {}

        public OrionDatagram(OrionOpcode opcode)
        {
            this.opcode = opcode;
            this.sourceAddr = IPAddress.Loopback;
        }

        //--- Public properties
        public OrionOpcode Opcode
        {
            get { return opcode; }
            set { opcode = value; }
        }

        public IPAddress SourceAddress
        {
            get { return sourceAddr; }
            set { sourceAddr = value; }
        }

        public void AddPacket(OrionEventPacket packet)
        {
            // A fifth packet throws, which keeps ToArray within its fixed buffer.
            if (eventPackets.Count == maxPacketsPerDatagram)
                throw new Exception("eventPackets.Count == maxPacketsPerDatagram");
            eventPackets.Add(packet);
        }

        public OrionEventPacket[] Packets
        {
            // Returns a new array on each call, but the packet objects in it are shared with the
            // datagram.
            get { return eventPackets.ToArray(); }
        }

        public byte[] ToArray()
        {
            //--- Create buffer 544*maxPacketsPerDatagram + 20 = 2196 byte
            const int packetSize = 544;
            // The length is set to the full capacity, so the result is always 2196 bytes whatever
            // the packet count, with unused space left as zeros.
            MemoryStream memStream = new MemoryStream(packetSize * maxPacketsPerDatagram + 20);
            memStream.SetLength(memStream.Capacity);
            BinaryWriter binWriter = new BinaryWriter(memStream);

            //--- 1. Write standart header
            binWriter.Write(eventPackets.Count);
            binWriter.Write(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sourceAddr.GetAddressBytes(), 0)));
            binWriter.Write(macroscopSignature);
            binWriter.Write((Int32) opcode);
            // The header is five Int32 values, 20 bytes in all: packet count, address, signature,
            // opcode and a zero.
            binWriter.Write((Int32) 0);
            //--- 2. Write params for Macroscop
            for (int i = 0; i < eventPackets.Count; ++i)
            {
                OrionEventPacket packet = eventPackets[i];

                //--- Save event for OrionCOMServer
                binWriter.Write(packet.EventDateTime.ToBinary());
                binWriter.Write((Int32) packet.EventType);
                binWriter.Write((Int32) packet.CameraID);

                // Each packet has 8 + 4 * 4 = 24 bytes of fields plus 520 skipped bytes, 544 in
                // all, which matches packetSize; four packets plus the header fill the 2196 bytes
                // exactly.
                binWriter.Write((Int32) (-1));
                binWriter.Write((Int32) 0);
                //--- Skip the parameter area
                binWriter.BaseStream.Position += maxParamsPerPackets * 4 * 65;
            }

            return memStream.ToArray();
        }

        //--- Static methods
        public static OrionDatagram OrionDatagramFromArray(byte[] buffer)
        {
            OrionDatagram datagram = new OrionDatagram();
            MemoryStream memStream = new MemoryStream(buffer);
            BinaryReader binReader = new BinaryReader(memStream);
            //--- Load standart header
            Int32 packetCount = binReader.ReadInt32();
            // HostToNetworkOrder reverses the swap done in ToArray, so the address bytes come back
            // in their original order.
            Int32 ip = IPAddress.HostToNetworkOrder(binReader.ReadInt32());
            datagram.sourceAddr = new IPAddress(BitConverter.GetBytes(ip));
            binReader.ReadInt32(); //macroscopSignature
            datagram.opcode = (OrionOpcode) binReader.ReadInt32();
            // Reserved header field, read and discarded.
            binReader.ReadInt32();
            //--- Load packets
            for (int i = 0; i < packetCount; ++i)
            {
                OrionEventPacket packet = new OrionEventPacket();
                //--- Load event
                packet.EventDateTime = DateTime.FromBinary(binReader.ReadInt64());
                packet.EventType = (OrionCameraEvent) binReader.ReadInt32();
                packet.CameraID = binReader.ReadInt32();
                binReader.ReadInt32();
                binReader.ReadInt32();
                binReader.BaseStream.Position += maxParamsPerPackets * 4 * 65;
                datagram.AddPacket(packet);
            }
            return datagram;
        }
    }

    /// <summary>
    /// Holds one event entry. The parameterless constructor leaves a zero camera id, the default
    /// event type and the default DateTime.
    /// </summary>
    public class OrionEventPacket
    {
        private Int32 cameraID;
        private OrionCameraEvent eventType;
        private DateTime eventDT;

        public OrionEventPacket() {}
        public OrionEventPacket(Int32 cameraid, OrionCameraEvent eventtype, DateTime eventdt)
        {
                cameraID = cameraid;
                eventType = eventtype;
                eventDT = eventdt;
        }

        public Int32 CameraID
        {
            get {return cameraID;}
            set {cameraID = value;}
        }
        public OrionCameraEvent EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }

        public DateTime EventDateTime 
        {
            get { return eventDT; }
            set { eventDT = value; }
        }
    }
}
