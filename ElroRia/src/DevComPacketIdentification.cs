using System;
using System.Linq;
using System.Text;

namespace ElroRia
{
    /// <summary>
    /// Identification frame "02 42 SEQ LEN data CKH CKL 03" (checksum as for data messages). The
    /// request has an empty payload: "02 42 SEQ 00 CKH CKL 03".
    /// The reply payload is:
    ///   [0..7]   serial number, 8 ASCII characters (see <see cref="EncodeSerialNumber"/>)
    ///   [8..11]  version: MicroId, Year, Month, Day (one byte each)
    ///   [12]     extra version
    ///   [13..]   device name, ASCII, the rest of the payload
    /// A shorter payload reads its missing bytes as 0.
    /// </summary>
    internal sealed class DevComPacketIdentification : DevComPacket
    {
        internal static int DefaultLength = 7;

        private const int SerialLength = 8;

        private const int NameStart = 13;

        private readonly byte[] payload;

        /// <summary>
        /// Request sent on connect.
        /// </summary>
        public DevComPacketIdentification(int sequence)
        {
            Sequence = sequence;
            payload = new byte[0];
            data = DevComPacketMessage.BuildFrame(new byte[] { DefinePacketStart, DefineCommandIdentification, (byte)sequence, 0 }, payload);
        }

        /// <summary>
        /// Reply received from the device.
        /// </summary>
        public DevComPacketIdentification(int sequence, int dataStart, uint dataLength, byte[] source)
        {
            Sequence = sequence;
            data = source;
            payload = new byte[dataLength];
            Array.Copy(source, dataStart, payload, 0, (int)dataLength);

            byte[] padded = new byte[Math.Max(payload.Length, NameStart)];
            Array.Copy(payload, padded, payload.Length);

            InfoSerial = Encoding.ASCII.GetString(padded, 0, SerialLength).TrimEnd('\0');
            InfoVersion = new VersionInformation(padded[8], padded[9], padded[10], padded[11]);
            ExtraVersion = padded[12];
            InfoName = Encoding.ASCII.GetString(padded, NameStart, padded.Length - NameStart).TrimEnd('\0');
        }

        public override String PacketTypeName => "Identification";

        public string InfoName { get; private set; }

        public string InfoSerial { get; private set; }

        public VersionInformation InfoVersion { get; private set; }

        public int ExtraVersion { get; private set; }

        /// <summary>
        /// Same identity when the payloads are equal; the sequence is not compared.
        /// </summary>
        internal bool ComparePackets(DevComPacketIdentification other)
        {
            return other != null && payload.SequenceEqual(other.payload);
        }

        /// <summary>
        /// The 8 serial bytes as the reply carries them: ASCII, cut to 8 or padded with 0.
        /// </summary>
        internal static byte[] EncodeSerialNumber(string serial)
        {
            byte[] result = new byte[SerialLength];
            byte[] ascii = Encoding.ASCII.GetBytes(serial ?? string.Empty);
            Array.Copy(ascii, result, Math.Min(ascii.Length, SerialLength));
            return result;
        }
    }
}
