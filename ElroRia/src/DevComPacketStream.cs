using System;

namespace ElroRia
{
    /// <summary>
    /// Fixed-length stream frame "02 AD d0 d1 CK 03" with two data bytes and an 8-bit checksum; it
    /// has no message id, so MessageType reads 0.
    /// </summary>
    internal sealed class DevComPacketStream : DevComPacketDataMessage
    {
        internal static int DefaultLength = 6;

        public DevComPacketStream(int dataStart, byte[] source)
        {
            Payload = CopyPayload(source, dataStart, source.Length - 2 - dataStart);
            DataType = DataTypes.Stream2Byte;
            data = source;
        }

        public override String PacketTypeName => "Stream";
    }
}
