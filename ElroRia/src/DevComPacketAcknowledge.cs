/*
 * Shared base storing the code byte that both acknowledgement frames carry.
 */
namespace ElroRia
{
    internal abstract class DevComPacketAcknowledge : DevComPacket
    {
        internal byte AckCode;
    }
}
