using System;

namespace ElroRia
{
    /// <summary>
    /// Error report from the device: "02 E5 SEQ LEN ID data CKH CKL 03", laid out like a normal data
    /// frame; its checksum is not checked.
    /// </summary>
    internal sealed class DevComPacketError : DevComPacket
    {
        public DevComPacketError(int sequence, int errorId, int dataStart, uint dataLength, byte[] source)
        {
            Sequence = sequence;
            ErrorId = errorId;
            ErrorData = new byte[dataLength];
            Array.Copy(source, dataStart, ErrorData, 0, (int)dataLength);
            data = source;
        }

        public override String PacketTypeName => "Error";

        public int ErrorId { get; private set; }

        public byte[] ErrorData { get; private set; }

        public override String ToString()
        {
            return $"ERR: SEQ = {Sequence:X2} ID = {ErrorId:X2} DATA = {{ {BitConverter.ToString(ErrorData).Replace("-", " ")} }}";
        }
    }
}
