namespace ElroRia
{
    /// <summary>
    /// Byte indexes inside a received frame, counted from the start byte.
    /// </summary>
    internal static class DevComPacketPosition
    {
        internal const int PacketStartPosition = 0;

        internal const int CommandPosition = 1;

        /// <summary>
        /// Length byte of normal frames; fat frames carry a 16-bit length at this index and the next.
        /// </summary>
        internal const int MessageLengthPosition = 3;

        internal const int IdentifierLengthPosition = 3;
    }
}
