/*
 * A positive acknowledgement packet: a five-byte frame echoing the low byte of a sequence number
 * together with an acknowledgement code.
 */
using System;

namespace ElroRia
{
    internal sealed class DevComPacketAcknowledgePositive : DevComPacketAcknowledge
    {
        internal static int DefaultLength = 5;

        public DevComPacketAcknowledgePositive(int sequence, AcknowledgementPositiveMessages code)
        {
            Sequence = sequence;
            AcknowledgeMessage = code;

            AckCode = (byte)code;
            // Only the low byte of the sequence goes into the frame, while Sequence keeps the full
            // value, so 0x1A3 sends 0xA3.
            data = new byte[] { DefinePacketStart, DefineCommandPositiveAcknowledgement, (byte)(sequence & 0x00FF), AckCode, DefinePacketEnd };
        }

        public override String PacketTypeName => "PositiveAck";

        public AcknowledgementPositiveMessages AcknowledgeMessage { get; private set; }

        public override String ToString()
        {
            String descrip;

            switch ((AcknowledgementPositiveMessages)AckCode)
            {
                case AcknowledgementPositiveMessages.DoesNotUnderstand:
                    descrip = "Do not understand";
                    break;
                case AcknowledgementPositiveMessages.NegativeUnlockSuccess:
                    descrip = "Negative unlock successfull";
                    break;
                case AcknowledgementPositiveMessages.Understood:
                    descrip = "Understood";
                    break;
                case AcknowledgementPositiveMessages.UnderstoodIgnore:
                    descrip = "Understood but ignoring";
                    break;
                default:
                    descrip = "Undefined status";
                    break;
            }
            // X2 sets a minimum of two hex digits, so sequence 0x1A3 still prints as 1A3; unknown
            // codes show Undefined status.
            return $"AKP: SEQ = {Sequence.ToString("X2")} MSG = {descrip}";
        }
    }
}
