using System;
using System.Collections.Generic;

namespace ElroRia
{
    /// <summary>
    /// Data frame: normal "02 cmd SEQ LEN ID data CKH CKL 03" (cmd 0x01, or 0x11 when an ack is
    /// required) and fat "02 cmd SEQ LENH LENL ID data CKH CKL 03" (cmd 0x02/0x12, payloads over
    /// 255 bytes). The checksum is the 16-bit sum from SEQ through the last data byte, high byte
    /// first.
    /// </summary>
    internal sealed class DevComPacketMessage : DevComPacketDataMessage
    {
        internal static int DefaultNormalLength = 8;

        internal static int DefaultFatLength = 9;

        /// <summary>
        /// Send form; the frame is built once <see cref="AssignSequence"/> gives the sequence. A null
        /// payload is sent as an empty one.
        /// </summary>
        public DevComPacketMessage(int messageId, byte[] payload, DevComManagerCore.AcknowledgementHandling ackHandle)
        {
            MessageType = messageId;
            prePackageData = payload ?? new byte[0];
            Payload = prePackageData;
            AcknowledgementHandle = ackHandle;
            DataType = (prePackageData.Length > 255) ? DataTypes.Fat : DataTypes.Normal;
        }

        /// <summary>
        /// Receive form; source is the whole frame, already checked by ProcessPacket.
        /// </summary>
        public DevComPacketMessage(int sequence, int messageId, int dataStart, uint dataLength, byte[] source, DevComManagerCore.AcknowledgementHandling ackHandle)
        {
            Sequence = sequence;
            MessageType = messageId;
            Payload = CopyPayload(source, dataStart, (int)dataLength);
            AcknowledgementHandle = ackHandle;
            DataType = (dataStart > 5) ? DataTypes.Fat : DataTypes.Normal;
            data = source;
        }

        public override String PacketTypeName => "Message";

        /// <summary>
        /// Signature for dropping back-to-back repeats: SEQ in the top byte, the command byte next and
        /// the frame checksum (which covers length, id and data) in the low 16 bits. The command byte
        /// is never 0, so a real frame never matches the initial 0.
        /// </summary>
        internal uint GetEncodedIdentifier
        {
            get
            {
                if (data == null) return 0;
                return ((uint)(Sequence & 0xFF) << 24) + ((uint)data[DevComPacketPosition.CommandPosition] << 16) +
                       CalculateChecksum(data, 2, data.Length - 3);
            }
        }

        internal override void AssignSequence(int nextSequence)
        {
            base.AssignSequence(nextSequence);

            bool withAck = AcknowledgementHandle == DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement;
            int len = prePackageData.Length;
            byte[] header;
            if (len > 255)
            {
                header = new byte[] { DefinePacketStart, (byte)(withAck ? DefineCommandFatWithResponseMessage : DefineCommandFatMessage),
                    (byte)nextSequence, (byte)(len >> 8), (byte)len, (byte)MessageType };
            }
            else
            {
                header = new byte[] { DefinePacketStart, (byte)(withAck ? DefineCommandNormalWithResponseMessage : DefineCommandNormalMessage),
                    (byte)nextSequence, (byte)len, (byte)MessageType };
            }
            data = BuildFrame(header, prePackageData);
        }

        /// <summary>
        /// Appends the payload, the checksum over [2 .. end of payload] (high byte first) and the end byte.
        /// </summary>
        internal static byte[] BuildFrame(byte[] header, byte[] payload)
        {
            List<byte> frame = new List<byte>(header);
            frame.AddRange(payload);
            frame.AddRange(new byte[] { 0, 0, DefinePacketEnd });

            byte[] result = frame.ToArray();
            uint checksum = CalculateChecksum(result, 2, result.Length - 3);
            result[result.Length - 3] = (byte)(checksum >> 8);
            result[result.Length - 2] = (byte)(checksum & 0xFF);
            return result;
        }
    }
}
