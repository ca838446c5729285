using System;

namespace ElroRia
{
    /// <summary>
    /// Fixed-length stream frame "02 AE N d0 d1 CK 03"; N (outside the 8-bit checksum) names the
    /// stream and is given as MessageType.
    /// </summary>
    internal sealed class DevComPacketStreamNth : DevComPacketDataMessage
    {
        internal static int DefaultLength = 7;

        public DevComPacketStreamNth(int dataStart, byte n, byte[] source)
        {
            MessageType = n;
            Payload = CopyPayload(source, dataStart, source.Length - 2 - dataStart);
            DataType = DataTypes.StreamNthByte;
            data = source;
        }

        public override String PacketTypeName => "StreamNth";
    }
}
