namespace ElroRia
{
    /// <summary>
    /// Common base of the packets that carry application data; these are the packets handed to the
    /// application through <see cref="IDevComDataMessage"/>.
    /// </summary>
    public abstract class DevComPacketDataMessage : DevComPacket, IDevComDataMessage
    {
        public enum DataTypes
        {
            Normal,
            Fat,
            Stream2Byte,
            StreamNthByte,
            Psoc
        }

        public int MessageType { get; protected set; }

        public byte[] Payload { get; protected set; }

        public DataTypes DataType { get; protected set; }

        /// <summary>
        /// Copies length bytes from start; e.g. start 5 and length 2 of a normal frame give its two data bytes.
        /// </summary>
        protected static byte[] CopyPayload(byte[] source, int start, int length)
        {
            byte[] result = new byte[length];
            System.Array.Copy(source, start, result, 0, length);
            return result;
        }
    }
}
