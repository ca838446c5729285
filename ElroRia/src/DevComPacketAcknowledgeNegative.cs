/*
 * A negative acknowledgement packet: a four-byte frame carrying an error code, with optional extra
 * text for display.
 */
using System;

namespace ElroRia
{
    internal sealed class DevComPacketAcknowledgeNegative : DevComPacketAcknowledge
    {
        /// <summary>
        /// Matches the frame built below (start, command, code, end); PacketAssembler uses it as
        /// the whole frame length.
        /// </summary>
        internal static int DefaultLength = 4;

        public DevComPacketAcknowledgeNegative(AcknowledgementNegativeMessages code)
        {
            // AcknowledgeMessage keeps the enum for AssignAcknowledge, while AckCode is the byte
            // placed in the frame.
            AcknowledgeMessage = code;

            AckCode = (byte)code;
            data = new byte[] { DefinePacketStart, DefineCommandNegativeAcknowledgement, AckCode, DefinePacketEnd };
        }

        public override String PacketTypeName => "NegativeAck";

        public AcknowledgementNegativeMessages AcknowledgeMessage { get; private set; }

        public String AdditionalInfo { get; set; }

        public String DebugInfo { get; set; }

        /// <summary>
        /// Codes outside the enum become Undefined Error. AdditionalInfo and DebugInfo are appended
        /// only when non-empty, giving for example "AKN: Length Error (len 7) ref={ x }".
        /// </summary>
        public override String ToString()
        {
            String descrip;

            switch ((AcknowledgementNegativeMessages)AckCode)
            {
                case AcknowledgementNegativeMessages.ChecksumError:
                    descrip = "Checksum Error";
                    break;
                case AcknowledgementNegativeMessages.CommandIdError:
                    descrip = "Command ID Error";
                    break;
                case AcknowledgementNegativeMessages.InvalidStartFound:
                    descrip = "Invalid start found at expected location";
                    break;
                case AcknowledgementNegativeMessages.LengthError:
                    descrip = "Length Error";
                    break;
                case AcknowledgementNegativeMessages.MessageIdError:
                    descrip = "Message ID Error";
                    break;
                case AcknowledgementNegativeMessages.HardwareCommError:
                    descrip = "Internal hardware communication Error";
                    break;
                default:
                    descrip = "Undefined Error";
                    break;
            }

            return $"AKN: {descrip}{(String.IsNullOrEmpty(AdditionalInfo)?String.Empty:$" ({AdditionalInfo})")}{(String.IsNullOrEmpty(DebugInfo)?String.Empty:$" ref={{ {DebugInfo} }}")}";
        }
    }
}
