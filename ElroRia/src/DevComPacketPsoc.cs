using System;

namespace ElroRia
{
    /// <summary>
    /// Data frame of the PSoC variant: "01 ID LENL LENH data CKL CKH end"; it has no sequence.
    /// </summary>
    internal sealed class DevComPacketPsoc : DevComPacketDataMessage
    {
        public DevComPacketPsoc(int messageId, int dataStart, uint dataLength, byte[] source)
        {
            MessageType = messageId;
            Payload = CopyPayload(source, dataStart, (int)dataLength);
            DataType = DataTypes.Psoc;
            data = source;
        }

        public override String PacketTypeName => "Psoc";
    }
}
