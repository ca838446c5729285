using System;

namespace ElroRia
{
    /// <summary>
    /// Arbitrary bytes, written as they are and never acknowledged; also used for debug dumps.
    /// </summary>
    internal sealed class DevComPacketRaw : DevComPacket
    {
        public DevComPacketRaw(byte[] raw)
        {
            data = raw;
        }

        public override String PacketTypeName => "Raw";

        public override String ToString()
        {
            return "RAW: { " + ((data == null || data.Length == 0) ? "null" : BitConverter.ToString(data).Replace("-", " ")) + " }";
        }
    }
}
