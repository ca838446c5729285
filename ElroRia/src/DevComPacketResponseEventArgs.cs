using System;

namespace ElroRia
{
    /// <summary>
    /// Reply the device gave to a sent packet: a positive or a negative acknowledgement and its code.
    /// </summary>
    internal class DevComPacketResponseEventArgs : EventArgs
    {
        public DevComPacketResponseEventArgs(DevComPacket.AcknowledgementPositiveMessages positiveMessage)
        {
            IsPositive = true;
            PositiveMessage = positiveMessage;
        }

        public DevComPacketResponseEventArgs(DevComPacket.AcknowledgementNegativeMessages negativeMessage)
        {
            IsPositive = false;
            NegativeMessage = negativeMessage;
        }

        public Boolean IsPositive { get; private set; }

        public DevComPacket.AcknowledgementPositiveMessages PositiveMessage { get; private set; }

        public DevComPacket.AcknowledgementNegativeMessages NegativeMessage { get; private set; }
    }
}
