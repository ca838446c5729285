/*
 * Base for all device packets, holding the raw frame bytes together with retry and retransmission
 * counters that a sending loop drives. RetryIncrement flags a retransmission every hundredth call,
 * NeedsRetryNow and NeedsImmediateSend each report their flag once, and NeedsAbortNow decides from
 * the accumulated counts when to give up. The class also defines the frame markers and command
 * codes that the assembler matches, offers two 16-bit checksums, and forwards acknowledgements to
 * subscribers of OnPacketAcknowledge.
 */
using System;
using System.Text;
using System.Threading;

namespace ElroRia
{
    /// <summary>
    /// The default packet type
    /// </summary>
    public abstract class DevComPacket
    {
        public enum AcknowledgementNegativeMessages : byte
        {
            ChecksumError = 0,
            LengthError = 1,
            CommandIdError = 2,
            MessageIdError = 3,
            HardwareCommError = 4,
            InvalidStartFound = 5
        }

        public enum AcknowledgementPositiveMessages : byte
        {
            Understood = 0xCC,
            UnderstoodIgnore = 0x0C,
            DoesNotUnderstand = 0x30,
            NegativeUnlockSuccess = 0xAA,
        }

        internal delegate void DevComPacketResponseDelegate(Object sender, DevComPacketResponseEventArgs e);

        internal event DevComPacketResponseDelegate OnPacketAcknowledge;

        public string DeviceSerial { get; internal set; }

        public Int32 DeviceKey { get; internal set; }

        public Int32 Sequence { get; protected set; }

        internal Int32 RetryCounter { get; set; }

        internal DevComManagerCore.AcknowledgementHandling AcknowledgementHandle { get; set; }

        protected byte[] data;

        protected byte[] prePackageData;

        protected Boolean immediateRetrans;

        protected Boolean needsRetrans;

        protected Int32 retransCounter;

        protected Int32 negativeRetrans;

        public abstract string PacketTypeName { get; }

        /// <summary>
        /// Formats data as space-separated two-digit hex, so the bytes 2, 0x0F, 1, 3 give "PK?: {
        /// 02 0F 01 03 }".
        /// </summary>
        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            if (data == null)
            {
                return "PK?: { null }";
            }
            for (Int32 i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(" ");
                }
                result.Append(data[i].ToString("X2"));
            }
            return "PK?: { "+((result.Length <= 0) ? "null" : result.ToString())+" }";
        }

        public byte[] GetRawData()
        {
            return data;
        }

        /// <summary>
        /// Sums the bytes from startPos up to but not including endPos, wrapping at 16 bits; both
        /// positions must lie before the last byte of source, and an invalid range returns 0.
        /// </summary>
        internal static uint CalculateChecksum(byte[] source, int startPos, int endPos)
        {
            if (startPos < 0 || startPos >= (source.Length - 1) || endPos < 0 || endPos >= (source.Length - 1) || endPos < startPos)
            {
                return 0;
            }
            uint result = 0;

            for (int i = startPos; i < endPos; i++)
            {
                result = (source[i] + result) & 0xFFFF;
            }

            return result;
        }

        /// <summary>
        /// Returns the 16-bit two's complement of the byte sum, so sum plus checksum is 0 modulo
        /// 65536; a sum of 0x30 gives 0xFFD0. An invalid range returns 0xffff.
        /// </summary>
        internal static uint CalculateChecksumPsoc(byte[] source, int startPos, int endPos)
        {
            if (startPos < 0 || startPos >= (source.Length - 1) || endPos < 0 || endPos >= (source.Length - 1) || endPos < startPos)
            {
                return 0xffff;
            }

            uint result = 0;

            for (int i = startPos; i < endPos; i++)
            {
                result = (result + source[i]);
            }

            return (1 + ~result) & 0xFFFF;
        }


        internal virtual void AssignSequence(int nextSequence)
        {
            Sequence = nextSequence;
        }

        /// <summary>
        /// Every hundredth call sets needsRetrans for NeedsRetryNow to pick up; every other call
        /// sleeps 1 ms, pacing the polling loop.
        /// </summary>
        internal virtual void RetryIncrement()
        {
            RetryCounter++;
            if ((RetryCounter % 100) == 0)
            {
                needsRetrans = true;
            }
            else
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// These start and end values are what PacketAssembler scans for; an end-valued byte inside
        /// a frame triggers an early scan.
        /// </summary>
        internal const int DefinePacketStart = 2;
        internal const int DefinePacketEnd = 3;

        internal const int DefinePacketPsocStart = 1;
        internal const int DefinePacketPsocEnd = 23;

        internal const int DefineCommandNormalMessage = 0x01;
        internal const int DefineCommandFatMessage = 0x02;
        internal const int DefineCommandNormalWithResponseMessage = 0x11;
        internal const int DefineCommandFatWithResponseMessage = 0x12;


        internal const int DefineCommandNegativeAcknowledgement = 0x0F;
        internal const int DefineCommandPositiveAcknowledgement = 0xE0;

        internal const int DefineCommandBootloaderMessage = 0xB0;

        internal const int DefineCommandStreamMessage2Byte = 0xAD;
        internal const int DefineCommandStreamMessageNthByte = 0xAE;

        internal const int DefineCommandCalibrationMessage = 0xCA;

        internal const int DefineCommandIdentification = 0x42;

        internal const int DefineCommandError = 0xE5;

        internal Boolean NeedsRetryNow()
        {
            Boolean result;

            if (needsRetrans)
            {
                retransCounter++;
                needsRetrans = false;
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Gives up after three timed retransmissions, three negative acknowledgements, or four of
        /// both combined, such as two of each.
        /// </summary>
        internal Boolean NeedsAbortNow()
        {
            return
                (retransCounter >= 3 ||
                negativeRetrans >= 3 ||
                (retransCounter + negativeRetrans) >= (3+1));
        }

        /// <summary>
        /// Counts a negative retransmission toward NeedsAbortNow and sets a resend flag that
        /// NeedsImmediateSend reports once.
        /// </summary>
        internal void NeedsImmediateSendSet()
        {
            immediateRetrans = true;
            negativeRetrans++;
        }

        internal Boolean NeedsImmediateSend()
        {
            Boolean result;

            if (immediateRetrans)
            {
                immediateRetrans = false;
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        internal void AssignAcknowledge(DevComPacketAcknowledge ack)
        {
            // Copying the event to a local before the null check stops an unsubscribe on another
            // thread from emptying it between the check and the call.
            DevComPacketResponseDelegate ackEvent = OnPacketAcknowledge;
            if (ackEvent != null)
            {
                // Each acknowledgement subtype passes its own message enum to the event arguments;
                // any other DevComPacketAcknowledge type raises nothing.
                DevComPacketAcknowledgePositive pos = ack as DevComPacketAcknowledgePositive;
                if (pos != null)
                {
                    ackEvent(this, new DevComPacketResponseEventArgs(pos.AcknowledgeMessage));
                }
                DevComPacketAcknowledgeNegative neg = ack as DevComPacketAcknowledgeNegative;
                if (neg != null)
                {
                    ackEvent(this, new DevComPacketResponseEventArgs(neg.AcknowledgeMessage));
                }
            }
        }
    }
}
