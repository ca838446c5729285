using System;

namespace ElroRia
{
    /// <summary>
    /// Bootloader frame "02 B0 SEQ LEN ID data CKH CKL 03", laid out and checksummed like a normal
    /// data frame. Sent: ID is the entry/exit type and data the reference serial.
    /// </summary>
    internal sealed class DevComPacketBoot : DevComPacket
    {
        internal enum EntryExitMessageType
        {
            Enter = 1,
            Abort = 2,
            Exit = 3
        }

        public DevComPacketBoot(EntryExitMessageType messageType, byte[] referenceSerial, DevComManagerCore.AcknowledgementHandling ackHandle)
        {
            MessageId = (int)messageType;
            prePackageData = referenceSerial ?? new byte[0];
            AcknowledgementHandle = ackHandle;
        }

        public DevComPacketBoot(int sequence, int messageId, int dataStart, uint dataLength, byte[] source)
        {
            Sequence = sequence;
            MessageId = messageId;
            prePackageData = new byte[dataLength];
            Array.Copy(source, dataStart, prePackageData, 0, (int)dataLength);
            data = source;
        }

        public override String PacketTypeName => "Boot";

        public int MessageId { get; private set; }

        internal override void AssignSequence(int nextSequence)
        {
            base.AssignSequence(nextSequence);
            data = DevComPacketMessage.BuildFrame(
                new byte[] { DefinePacketStart, DefineCommandBootloaderMessage, (byte)nextSequence, (byte)prePackageData.Length, (byte)MessageId },
                prePackageData);
        }
    }
}
