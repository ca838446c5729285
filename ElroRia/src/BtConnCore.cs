/*
 * Reassembles framed device packets from bytes that arrive one at a time. Each byte is appended to
 * a buffer that persists between calls, and a scan runs only when an end-marker byte arrives. The
 * scan drops junk before the start marker, uses the command byte to find the frame length, and
 * cuts out a frame that exactly fills the buffer. The cut bytes go to ProcessPacket, and the
 * result is stamped with this connection's DeviceKey and SerialNumber, optionally logged, and
 * offered to HandleCommonPackets.
 */
using System.Collections.Generic;


namespace ElroRia
{
    public abstract class BtConnCore : ManagedConnection
    {
        /// <summary>
        /// Holds every byte received since the last completed or discarded frame, so a frame split
        /// across many calls is built up here.
        /// </summary>
        protected List<byte> byteBuffer = new List<byte>();

        protected BtConnCore(int myRefKey)
            : base(myRefKey)
        {
        }


        /// <summary>
        /// Returns true only when a frame was decoded and HandleCommonPackets accepted it; every
        /// other path returns false, either to wait for more bytes or after discarding data.
        /// </summary>
        protected bool PacketAssembler(byte input)
        {
            byteBuffer.Add(input);
            // Bytes other than the end marker are only stored; an end-valued byte inside a payload
            // starts a scan that finds the frame too short and returns to wait.
            if (input != DevComPacket.DefinePacketEnd)
            {
                return false;
            }

            bool done = false;
            // done is set only when HandleCommonPackets accepts a packet; otherwise the loop
            // rescans, finds the now empty buffer has no start marker, clears it and returns
            // false.
            while (done == false)
            {
                // look for start
                int foundPos = byteBuffer.FindIndex(item => item == DevComPacket.DefinePacketStart);
                if (foundPos < 0)
                {
                    byteBuffer.Clear();
                    return false;
                }
                if (foundPos > 0)
                {
                    // remove junk at start
                    byteBuffer.RemoveRange(0, foundPos);
                }

                int useableLen = byteBuffer.Count;
                int packetLen;
                int dataLen = 0;

                // The command byte sets the fixed frame length; message, error and identification
                // types also carry a length byte or field that is added as payload, while
                // acknowledgement and stream types have none.
                switch (byteBuffer[DevComPacketPosition.CommandPosition])
                {
                    case DevComPacket.DefineCommandNormalMessage:
                    case DevComPacket.DefineCommandNormalWithResponseMessage:
                    case DevComPacket.DefineCommandError:
                        packetLen = DevComPacketMessage.DefaultNormalLength;
                        if (useableLen < packetLen)
                        {
                            return false;
                        }
                        dataLen = byteBuffer[DevComPacketPosition.MessageLengthPosition];
                        break;

                    case DevComPacket.DefineCommandFatMessage:
                    case DevComPacket.DefineCommandFatWithResponseMessage:
                        packetLen = DevComPacketMessage.DefaultFatLength;
                        if (useableLen < packetLen)
                        {
                            return false;
                        }
                        // Fat messages carry a 16-bit big-endian payload length in bytes 3 and 4,
                        // so 0x01 and 0x20 give 288.
                        dataLen = ((byteBuffer[3] << 8) + byteBuffer[4]);
                        break;

                    case DevComPacket.DefineCommandPositiveAcknowledgement:
                        packetLen = DevComPacketAcknowledgePositive.DefaultLength;
                        break;

                    case DevComPacket.DefineCommandNegativeAcknowledgement:
                        packetLen = DevComPacketAcknowledgeNegative.DefaultLength;
                        break;

                    case DevComPacket.DefineCommandStreamMessage2Byte:
                        packetLen = DevComPacketStream.DefaultLength;
                        break;

                    case DevComPacket.DefineCommandStreamMessageNthByte:
                        packetLen = DevComPacketStreamNth.DefaultLength;
                        break;

                    case DevComPacket.DefineCommandIdentification:
                        packetLen = DevComPacketIdentification.DefaultLength;
                        if (useableLen < packetLen)
                        {
                            return false;
                        }
                        dataLen = byteBuffer[DevComPacketPosition.IdentifierLengthPosition];
                        break;

                    default:
                        // An unknown command byte means this start marker did not begin a frame,
                        // so it is dropped and the search resumes at the next start marker.
                        byteBuffer.RemoveAt(0);
                        continue;
                }

                // Example: a positive acknowledgement is 5 bytes with no payload; if its sequence
                // byte equals the end marker, a scan runs at 3 bytes, finds 3 < 5 and waits for
                // the real end byte.
                int totalLen = packetLen + dataLen;
                // wait for more data if we dont have enough yet
                if (useableLen < totalLen)
                {
                    return false;
                }

                // if extra data on the front or end, then remove the first byte and start again => edge case
                if ((useableLen != totalLen) || byteBuffer[(totalLen - 1)] != DevComPacket.DefinePacketEnd)
                {
                    byteBuffer.RemoveAt(0);
                    continue;
                }

                // copy out the byte array into the data packet and remove the bytes from the main buffer.
                byte[] workArray = byteBuffer.GetRange(0, totalLen).ToArray();
                byteBuffer.RemoveRange(0, totalLen);

                // check for correct start now (probable discarded at the ProcessPacket stage anyway)
                if (workArray[DevComPacketPosition.PacketStartPosition] != DevComPacket.DefinePacketStart)
                {
                    GenerateErrorInvalidStart(workArray[DevComPacketPosition.PacketStartPosition], workArray);
                }
                else
                {
                    switch (workArray[DevComPacketPosition.CommandPosition])
                    {
                        case DevComPacket.DefineCommandNormalMessage:
                        case DevComPacket.DefineCommandNormalWithResponseMessage:
                        case DevComPacket.DefineCommandFatMessage:
                        case DevComPacket.DefineCommandFatWithResponseMessage:
                        case DevComPacket.DefineCommandPositiveAcknowledgement:
                        case DevComPacket.DefineCommandNegativeAcknowledgement:
                        case DevComPacket.DefineCommandStreamMessage2Byte:
                        case DevComPacket.DefineCommandStreamMessageNthByte:
                        case DevComPacket.DefineCommandIdentification:
                        case DevComPacket.DefineCommandError:
                            break;

                        default:
                            GenerateErrorCommandId(workArray[DevComPacketPosition.CommandPosition], workArray);
                            return false;
                    }
                }

                // Level 2 and above logs the raw bytes before decoding, so frames that
                // ProcessPacket rejects still appear in the debug output.
                if (DevComManagerCore.DebugLevel >= 2)
                {
                    // at the moment just convert the array to a raw message
                    OnDeviceDebugInformation(true,
                        new DevComPacketRaw(workArray).ToString());
                }
                // need to know the type of package down stream so unable to convert here
                DevComPacket currentPacket = ProcessPacket(workArray);
                // A null result abandons this frame, whose bytes have already been removed from
                // the buffer.
                if (currentPacket == null)
                {
                    return false;
                }
                currentPacket.DeviceKey = DeviceKey;
                currentPacket.DeviceSerial = SerialNumber;

                // sending info to the main application for debug purposes
                if (DevComManagerCore.DebugLevel >= 1)
                {
                    OnDeviceDebugInformation(true,
                        currentPacket.ToString());
                }

                if (HandleCommonPackets(currentPacket))
                {
                    done = true;
                }
            }
            return true;
        }
    }
}
