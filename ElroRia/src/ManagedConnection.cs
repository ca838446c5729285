using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace ElroRia
{
    /// <summary>
    /// Class for taking opaque reads and writes and doing formal evaluation of the buffer contents; also implements a backgrounds
    /// multi-threaded read/write buffer for taking data off buffers and sequencing writes while properly handling retry and abort
    /// actions using an event.
    /// </summary>
    public abstract class ManagedConnection : IDisposable
    {
        /// <summary>
        /// Number of errors that are accepted within the same logical burst
        /// </summary>
        internal const int ErrorQuantityForSilence = 5;

        /// <summary>
        /// Dispatch thread used to take data off the device to be read and processed.
        /// </summary>
        protected readonly BackgroundWorker BackWorkerRead;

        /// <summary>
        /// Dispatch thread used to write data to the device.
        /// </summary>
        protected readonly BackgroundWorker BackWorkerWrite;

        /// <summary>
        /// Packet that is associated to the connected device; if null this device was not connected.
        /// </summary>
        internal DevComPacketIdentification CurrentIdentification;

        /// <summary>
        /// Current message to be written to the device, null if no writes are pending.
        /// </summary>
        protected DevComPacket currentMessage;

        /// <summary>
        /// True if ready to process data, and not busy doing initial identification.
        /// </summary>
        protected bool readyToStart;

        /// <summary>
        /// True if the communication handles are ok; set to false when exception occurs during either/both read/write; if false
        /// then the creation of handles is attempted.
        /// </summary>
        protected bool ioOk;

        /// <summary>
        /// Previous connection state compared against latest results.
        /// </summary>
        protected bool prevConnectionState;

        /// <summary>
        /// Signature of previous data message packet to attempt to filter out duplicates.
        /// </summary>
        protected uint myPreviousIdentifier;

        /// <summary>
        /// Internal reference key (zero-based) to this HID device given by consumer.
        /// </summary>
        protected readonly int MyKey;

        /// <summary>
        /// Number of milliseconds to wait before pulling for more data.
        /// </summary>
        private int mySendDelay;

        #region Required Implementation by Derived Classes
        /// <summary>
        /// Configures and begins the foreground/background tasks to communicate with the device.
        /// </summary>
        protected internal abstract void Start();

        /// <summary>
        /// Stops the foreground/background tasks to communicate with the device, and ceases any communication on events.
        /// </summary>
        protected internal abstract void Stop();

        /// <summary>
        /// Writes the specified packet to the device; if 'False' is returned then the communication problem was serious and
        /// forced the cancellation of this background task, hence a full system application shutdown and restart is required.
        /// </summary>
        /// <param name="hidPack"></param>
        /// <returns></returns>
        protected internal abstract bool WriteBytes(DevComPacket hidPack);

        /// <summary>
        /// see <see cref="WriteBytes(DevComPacket)"/>
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        protected internal abstract bool WriteBytes(byte[] array);

        protected internal abstract void BackWorkerReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e);

        protected internal abstract void BackWorkerReaderDoWork(object sender, DoWorkEventArgs e);

        protected internal abstract void BackWorkerWriterRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e);

        protected internal abstract void BackWorkerWriterDoWork(object sender, DoWorkEventArgs e);

        /// <summary>
        /// Attempts to create the base communication device to start talking to the device.
        /// </summary>
        /// <param name="forceDisconnect"></param>
        protected internal abstract void CreateIOHandles(bool forceDisconnect = false);
        #endregion
        #region Public Abstract Methods / Virtual
        /// <summary>
        /// Handler for data and status notifications raised by this connection.
        /// </summary>
        internal delegate void HidPassthroughTransport(object sender, DevComPassthroughObject e);

        /// <summary>
        /// Passthrough transport method used to capture data from the dispatch thread.
        /// </summary>
        internal event HidPassthroughTransport PassthroughTransport;
        #endregion
        #region Constructor/Destructor
        /// <summary>
        /// Both workers are created and wired here but not started. The abstract handlers only run
        /// once a derived Start launches the workers.
        /// </summary>
        protected ManagedConnection(int myRefKey)
        {
            MyKey = myRefKey;

            // setup the reader thread
            BackWorkerRead = new BackgroundWorker();
            BackWorkerRead.DoWork += BackWorkerReaderDoWork;
            BackWorkerRead.RunWorkerCompleted += BackWorkerReaderRunWorkerCompleted;
            BackWorkerRead.WorkerSupportsCancellation = true;

            // setup the writer thread
            BackWorkerWrite = new BackgroundWorker();
            BackWorkerWrite.DoWork += BackWorkerWriterDoWork;
            BackWorkerWrite.RunWorkerCompleted += BackWorkerWriterRunWorkerCompleted;
            BackWorkerWrite.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Finalizer path passes false so an override can tell it apart from an explicit Dispose
        /// call.
        /// </summary>
        ~ManagedConnection()
        {
            Dispose(false);
        }
        #endregion
        #region Externally Exposed Properties/Methods
        /// <summary>
        /// Internal reference key (zero-based) to this device given by consumer.
        /// </summary>
        public int DeviceKey => MyKey;

        /// <summary>
        /// The name of the device defined by the device micro.
        /// </summary>
        public string DeviceName
        {
            get
            {
                // Returns a fixed placeholder until HandleCommonPackets has accepted an
                // identification packet.
                if (CurrentIdentification != null) return CurrentIdentification.InfoName;
                return "Name not resolved";
            }
        }

        /// <summary>
        /// Number of milliseconds to wait before pulling for more data.  This is the most recent value populated in the
        /// running configuration database.
        /// </summary>
        public int SendDelay
        {
            get => mySendDelay;
            internal set
            {
                // Clamped to 0..500 ms: 750 is stored as 500 and -20 as 0. Zero skips the sleep
                // after each write in TryNextWriteAction.
                if (value < 0) value = 0;
                if (value > 500) value = 500;
                mySendDelay = value;
            }
        }

        /// <summary>
        /// The version information for the device.
        /// </summary>
        public VersionInformation VersionInfo
        {
            get { return CurrentIdentification?.InfoVersion; }
        }

        /// <summary>
        /// The extra version information for the device.
        /// </summary>
        public int ExtraVersion
        {
            get
            {
                // Reads as 0 before identification, the same as a device that reports 0.
                if (CurrentIdentification != null) return CurrentIdentification.ExtraVersion;
                return 0;
            }
        }

        /// <summary>
        /// Pre-formatted string of the version 'x.y.u.z'.
        /// </summary>
        public string VersionString
        {
            get
            {
                if (CurrentIdentification != null) return CurrentIdentification.InfoVersion.ToString();
                return string.Empty;
            }
        }

        /// <summary>
        /// The unique serial number of the device.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Placeholder serial returned before identification. Status notifications raised
                // before discovery carry this value too.
                if (CurrentIdentification != null) return CurrentIdentification.InfoSerial;
                return "99999BBB";
            }
        }

        public bool TestDisconnected { get; set; }

        /// <summary>
        /// If true then the communication device identified at <see cref="DeviceKey"/> is not operating properly.
        /// </summary>
        /// <remarks>
        /// Recommended to test for this consistently within custom reader threads to ensure cancellation does not happen
        /// during high activity.
        /// </remarks>
        public bool Disconnected
        {
            get => !ioOk;
            // Any assignment, true or false, calls CreateIOHandles with forceDisconnect left at
            // false.
            set { CreateIOHandles(); }
        }

        /// <summary>
        /// Time stamp of when the most recent valid read was received.
        /// </summary>
        public DateTime LastReadTime { get; private set; }

        /// <summary>
        /// Time stamp of when the last valid write was attempted.
        /// </summary>
        public DateTime LastWriteTime { get; private set; }
        #endregion
        #region Internal Parameters
        /// <summary>
        /// Sequence numbers run 0..255 inclusive and then wrap. This fits the single byte that
        /// positive acknowledgements echo back at source[2].
        /// </summary>
        internal readonly SequenceManager CurrentSequence = new SequenceManager(0xFF);
        #endregion
        #region Protected Parameters
        /// <summary>
        /// Held by HandleCommonPackets around each read-side check or change of currentMessage, and
        /// by TryNextWriteAction around the write side.
        /// </summary>
        protected readonly Mutex QueueMutex = new Mutex();

        /// <summary>
        /// Outgoing packets in FIFO order. The concurrent queue lets WritePacket and
        /// SendIdentificationPacket enqueue from any thread while the writer dequeues.
        /// </summary>
        protected readonly ConcurrentQueue<DevComPacket> MessageQueue = new ConcurrentQueue<DevComPacket>();

        protected Mutex writeMutex = new Mutex();

        protected Random myRandom = new Random();
        #endregion
        #region Error Handling
        /// <summary>
        /// True to send negative ACK messages when error conditions such as invalid packets are noticed.
        /// </summary>
        internal virtual bool DoHandleErrors => true;

        /// <summary>
        /// Negative acknowledgements sent in the current burst. Each valid packet lowers it by one,
        /// so after 5 errors at least one valid packet must arrive before another is sent.
        /// </summary>
        protected int ErrorCount { get; set; }
        #endregion
        #region Packet Identification Timeout
        /// <summary>
        /// Set to 500 by SendIdentificationPacket.
        /// </summary>
        protected int IdentificationRetransTime { get; set; }

        /// <summary>
        /// Reset to 50 whenever a different identification is accepted.
        /// </summary>
        protected int IdentificationRetransCounter { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false without queuing when the handles are not OK. The sequence is taken at
        /// enqueue time, so queue order matches sequence order.
        /// </summary>
        public bool WritePacket(DevComPacket hidPack)
        {
            if (!ioOk) return false;

            hidPack.AssignSequence(CurrentSequence.GetSequence());
            MessageQueue.Enqueue(hidPack);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Called by the background threads to handle reception of data.
        /// </summary>
        internal DevComPacket ProcessPacket(byte[] source)
        {
            // Frames start with 2 (type at [1], end byte 3) or 1. Any rejected frame returns null
            // after a negative acknowledgement where allowed. Indexing assumes a non-empty array
            // at least as long as its frame type needs.
            uint recvdChecksum, actualChecksum;

            // prelim check; start and stop bytes must exist
            if (source[0] == DevComPacket.DefinePacketStart)
            {
                // A truncated or overrun frame leaves something other than 3 at the end, so it is
                // reported as a length error.
                if (source[source.Length - 1] != DevComPacket.DefinePacketEnd)
                {
                    GenerateErrorLength(source);
                    return null;
                }

                // Byte [1] selects the frame type. An unlisted type leaves the switch and is
                // reported below as a command-id error.
                switch (source[1])
                {
                    case DevComPacket.DefineCommandNormalMessage:
                    case DevComPacket.DefineCommandFatMessage:
                    case DevComPacket.DefineCommandNormalWithResponseMessage:
                    case DevComPacket.DefineCommandFatWithResponseMessage:
                        // message received, validate checksum only
                        recvdChecksum = ((uint)(source[source.Length - 3]) << 8) + source[source.Length - 2];
                        // The received checksum is the two bytes before the end byte, high byte
                        // first: ... 0x12 0x34 0x03 reads as 0x1234.
                        actualChecksum = DevComPacket.CalculateChecksum(source, 2, source.Length - 3);    // start after the start-of-packet, stop one early

                        if (recvdChecksum != actualChecksum)
                        {
                            GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                            return null;
                        }

                        DevComPacketMessage presult;
                        // Types 1 and 17 read a one-byte field at [3]. Types 2 and 18 read a
                        // two-byte high-first field from [3],[4], which shifts later fields by
                        // one: [3]=0x01, [4]=0x02 gives 0x0102. Types 17 and 18 are the variants
                        // that require acknowledgement.
                        switch (source[1])
                        {
                            case DevComPacket.DefineCommandNormalMessage:
                                presult = new DevComPacketMessage(source[2], source[4], 5, source[3], source, DevComManagerCore.AcknowledgementHandling.Normal);
                                break;
                            case DevComPacket.DefineCommandNormalWithResponseMessage:
                                presult = new DevComPacketMessage(source[2], source[4], 5, source[3], source, DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement);
                                break;
                            case DevComPacket.DefineCommandFatMessage:
                                presult = new DevComPacketMessage(source[2], source[5], 6, ((uint)source[3] << 8) + source[4], source, DevComManagerCore.AcknowledgementHandling.Normal);
                                break;
                            case DevComPacket.DefineCommandFatWithResponseMessage:
                                presult = new DevComPacketMessage(source[2], source[5], 6, ((uint)source[3] << 8) + source[4], source, DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement);
                                break;
                            default:
                                return null;
                        }

                        // ignore duplicate data messages
                        var myCalc = presult.GetEncodedIdentifier;
                        // Only back-to-back repeats are dropped, because the identifier is
                        // compared with the last accepted one alone: A, B, A passes all three.
                        if (myCalc == myPreviousIdentifier)
                        {
                            OnPacketMessageDuplication(myCalc);

                            presult = null;
                        }
                        else myPreviousIdentifier = myCalc;

                        // send acknowledgement for messages as appropriate
                        if (source[1] == DevComPacket.DefineCommandNormalWithResponseMessage || source[1] == DevComPacket.DefineCommandFatWithResponseMessage)
                        {
                            // The acknowledgement is sent even for a duplicate, which returns
                            // null. A device that resends after a lost ACK still gets its answer.
                            GeneratePositiveAck(source[2]);
                        }
                        return presult;
                    case DevComPacket.DefineCommandNegativeAcknowledgement:
                        // Negative acknowledgements carry no checksum. Byte [2] is cast straight
                        // to the reason enum, so an unknown value passes through as an undefined
                        // member.
                        return new DevComPacketAcknowledgeNegative((DevComPacket.AcknowledgementNegativeMessages)source[2]);
                    case DevComPacket.DefineCommandPositiveAcknowledgement:
                        // The sequence echoed at [2] is matched against the packet in flight in
                        // HandleCommonPackets.
                        return new DevComPacketAcknowledgePositive(source[2], (DevComPacket.AcknowledgementPositiveMessages)source[3]);
                    case DevComPacket.DefineCommandIdentification:
                        // identification string received
                        recvdChecksum = ((uint)(source[source.Length - 3]) << 8) + source[source.Length - 2];
                        actualChecksum = DevComPacket.CalculateChecksum(source, 2, source.Length - 3);    // start after the start-of-packet, stop one early

                        if (recvdChecksum != actualChecksum)
                        {
                            GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                            return null;
                        }
                        return new DevComPacketIdentification(source[2], 4, source[3], source);
                    case DevComPacket.DefineCommandBootloaderMessage:
                        // boot loader message with acknowledgement received, validate checksum only

                        recvdChecksum = ((uint)(source[source.Length - 3]) << 8) + source[source.Length - 2];
                        actualChecksum = DevComPacket.CalculateChecksum(source, 2, source.Length - 3);    // start after the start-of-packet, stop one early

                        if (recvdChecksum != actualChecksum)
                        {
                            GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                            return null;
                        }
                        return new DevComPacketBoot(source[2], source[4], 5, source[3], source);
                    case DevComPacket.DefineCommandStreamMessage2Byte:
                        // checksum byte only
                        recvdChecksum = source[source.Length - 2];
                        // Type 173 carries one checksum byte at Length-2 and compares only the low
                        // 8 bits of the computed sum.
                        actualChecksum = DevComPacket.CalculateChecksum(source, 2, source.Length - 2) & 0xFF;    // start after the start-of-packet, stop one early

                        if (recvdChecksum != actualChecksum)
                        {
                            GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                            return null;
                        }

                        return new DevComPacketStream(2, source);
                    case DevComPacket.DefineCommandStreamMessageNthByte:
                        // checksum byte only
                        recvdChecksum = source[source.Length - 2];
                        // Starts one byte later than type 173, leaving out source[2], which is
                        // handed to the packet separately.
                        actualChecksum = DevComPacket.CalculateChecksum(source, 3, source.Length - 2) & 0xFF;
                        if (recvdChecksum != actualChecksum)
                        {
                            GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                            return null;
                        }

                        return new DevComPacketStreamNth(3, source[2], source);
                    // Error frames are accepted without a checksum check.
                    case DevComPacket.DefineCommandError:
                        // error message received
                        return new DevComPacketError(source[2], source[4], 5, source[3], source);
                }
            }
            else if (source[0] == DevComPacket.DefinePacketPsocStart)
            {
                // Start byte 1 frames store the checksum low byte first (0x34 0x12 reads as
                // 0x1234). CalculateChecksumPsoc starts at index 0, so the start byte is included.
                recvdChecksum = source[source.Length - 3] + ((uint)source[source.Length - 2] << 8);
                actualChecksum = DevComPacket.CalculateChecksumPsoc(source, 0, source.Length - 3);

                if (recvdChecksum != actualChecksum)
                {
                    GenerateErrorChecksum(actualChecksum, recvdChecksum, source);
                    return null;
                }

                // The 16-bit field at [2],[3] is low byte first as well.
                return new DevComPacketPsoc(source[1], 4, source[2] + ((uint)source[3] << 8), source);
            }
            else
            {
                GenerateErrorInvalidStart(source[0], source);
                return null;
            }

            // Reached for an unknown type, reported with source[1] as the command id.
            GenerateErrorCommandId(source[1], source);
            return null;
        }

        /// <summary>
        /// Called by the background write thread to take next message off of the write queue and send it.
        /// </summary>
        protected internal void TryNextWriteAction()
        {
            // Held like the reader's acknowledgement handling, so currentMessage does not change
            // under either side.
            QueueMutex.WaitOne();
            try
            {
                // Only one packet is in flight at a time. A new one is dequeued only after
                // currentMessage is cleared by a matching ACK, an abort, or being fire-and-forget.
                if (currentMessage == null)
                {
                    //  no current message; try to get next event
                    if (!MessageQueue.TryDequeue(out currentMessage)) currentMessage = null;

                    if (currentMessage != null)
                    {
                        //  got one
                        LastWriteTime = DateTime.UtcNow;

                        WriteBytes(currentMessage);

                        //  check whether this must be ACK'd
                        if (currentMessage is DevComPacketRaw) currentMessage = null;
                        // Raw and Normal packets expect no reply. Clearing them lets the
                        // next call dequeue straight away.
                        if (currentMessage != null && currentMessage.AcknowledgementHandle == DevComManagerCore.AcknowledgementHandling.Normal) currentMessage = null;

                        // Blocks the writer thread for up to 500 ms after every first send.
                        if (SendDelay > 0) Thread.Sleep(SendDelay);
                    }
                    return;
                }

                // this device has an outstanding packet which requires a response of some sorts

                if (currentMessage.NeedsAbortNow())
                {
                    // The packet is dropped without notification, and the next queued packet goes out
                    // on the following call.
                    currentMessage = null;
                    return;
                }
                // Set by a negative acknowledgement. The packet is resent at once and its retry count
                // restarts from zero.
                if (currentMessage.NeedsImmediateSend())
                {
                    currentMessage.RetryCounter = 0;
                    LastWriteTime = DateTime.UtcNow;
                    WriteBytes(currentMessage);
                    return;
                }

                // Each call that reaches here advances the retry counter, so the rate of calls sets
                // the retry timing.
                currentMessage.RetryIncrement();
                if (currentMessage.NeedsRetryNow())
                {
                    //  send again
                    LastWriteTime = DateTime.UtcNow;
                    WriteBytes(currentMessage);
                }
            }
            finally
            {
                QueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Generates a packet to be sent out the link; use <see cref="WritePacket(DevComPacket)"/>.
        /// </summary>
        protected internal void SendIdentificationPacket()
        {
            var buildPack = new DevComPacketIdentification(CurrentSequence.GetSequence());

            // Bypasses WritePacket, so identification is queued even while ioOk is false.
            IdentificationRetransTime = 500;
            MessageQueue.Enqueue(buildPack);
        }
        #endregion
        #region Protected Methods
        protected virtual void OnReceiveMessage(IDevComDataMessage dataMessage)
        {
            // set the IO timer which keeps the connection open
            LastReadTime = DateTime.UtcNow;

            // Only data messages refresh LastReadTime. Acknowledgements and identification do not.
            PassthroughTransport?.Invoke(this, new DevComPassthroughMessage(dataMessage));
        }

        protected virtual void Dispose(bool disposing)
        {
            QueueMutex.Dispose();
            writeMutex.Dispose();
        }

        protected virtual void OnDeviceConnection(bool isConnected)
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetConnection(DeviceKey, SerialNumber, DeviceName, isConnected));
        }

        protected virtual void OnDeviceDiscover()
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetDiscovered(DeviceKey, SerialNumber, DeviceName));
        }

        protected virtual void OnDeviceConnecting()
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetConnecting(DeviceKey));
        }

        protected virtual void OnDeviceConnectionFailed()
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetConnectionFailed(DeviceKey));
        }

        protected virtual void OnPacketMessageDuplication(long signature)
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetDuplicateMessage(DeviceKey, SerialNumber, DeviceName, signature));
        }

        protected virtual void OnDeviceDebugInformation(bool isRead, string dataUsed)
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetDebugInfo(DeviceKey, SerialNumber, DeviceName, isRead, dataUsed));
        }

        protected virtual void OnDeviceErrorInformation(string dataUsed)
        {
            PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetError(DeviceKey, SerialNumber, DeviceName, dataUsed));
        }

        protected void GeneratePositiveAck(byte sequenceId)
        {
            var replyPackage = new DevComPacketAcknowledgePositive(sequenceId, DevComPacket.AcknowledgementPositiveMessages.Understood);

            // Written directly rather than queued, so the ACK is not held behind a packet awaiting
            // its own reply and uses no sequence number.
            SendPacket(replyPackage);
        }

        protected void GenerateErrorChecksum(uint checksumCalc, uint checksumFound, byte[] source)
        {
            var packAck = new DevComPacketAcknowledgeNegative(DevComPacket.AcknowledgementNegativeMessages.ChecksumError)
            {
                AdditionalInfo = $"Expected {checksumCalc:X} but found {checksumFound:X}"
            };

            GenerateErrorAndSend(packAck, source);
        }

        protected void GenerateErrorLength(byte[] source)
        {
            var packAck = new DevComPacketAcknowledgeNegative(DevComPacket.AcknowledgementNegativeMessages.LengthError)
            {
                AdditionalInfo = $"Expected {source.Length:X}"
            };

            GenerateErrorAndSend(packAck, source);
        }

        protected void GenerateErrorCommandId(byte commandId, byte[] source)
        {
            var packAck = new DevComPacketAcknowledgeNegative(DevComPacket.AcknowledgementNegativeMessages.CommandIdError)
            {
                AdditionalInfo = $"Found {commandId:X}"
            };

            GenerateErrorAndSend(packAck, source);
        }

        protected void GenerateErrorInvalidStart(byte start, byte[] source)
        {
            var packAck = new DevComPacketAcknowledgeNegative(DevComPacket.AcknowledgementNegativeMessages.InvalidStartFound)
            {
                AdditionalInfo = $"Found {start:X}"
            };

            GenerateErrorAndSend(packAck, source);
        }
        #endregion
        #region Background Thread Processing
        /// <summary>
        /// Returns true when the packet is one of the shared kinds and has been consumed, and false
        /// to leave it to the caller. Every recognised kind counts as valid traffic for the error
        /// limiter.
        /// </summary>
        protected bool HandleCommonPackets(DevComPacket hidPack)
        {
            // check for an acknowledgement -- during initialization some messages will
            //   have been sent that were only wanting acknowledgement but not a specific
            //   response; this allows those messages to be processed...
            var negativeAcknowledgement = hidPack as DevComPacketAcknowledgeNegative;
            if (negativeAcknowledgement != null)
            {
                EncounteredValidPacket();

                // how the negative acknowledgment is handled depends on the message that was
                //   sent previously...
                QueueMutex.WaitOne();
                // A negative acknowledgement carries no sequence, so it is applied to whichever
                // packet is in flight.
                if (currentMessage != null)
                {
                    currentMessage.AssignAcknowledge(negativeAcknowledgement);
                    // start a retry immediately
                    currentMessage.NeedsImmediateSendSet();
                }
                QueueMutex.ReleaseMutex();

                return true;
            }
            var positiveAcknowledgement = hidPack as DevComPacketAcknowledgePositive;
            if (positiveAcknowledgement != null)
            {
                EncounteredValidPacket();

                QueueMutex.WaitOne();
                // A stale or mismatched positive ACK is consumed but leaves the packet in flight
                // to be retried.
                if (currentMessage != null && positiveAcknowledgement.Sequence == currentMessage.Sequence)
                {
                    currentMessage.AssignAcknowledge(positiveAcknowledgement);
                    currentMessage = null;
                }
                QueueMutex.ReleaseMutex();

                return true;
            }
            var identification = hidPack as DevComPacketIdentification;
            if (identification != null)
            {
                EncounteredValidPacket();

                // A new or changed identity raises a discovery. The same identity after a lost
                // connection raises a reconnection instead. Repeated identical packets raise
                // nothing.
                if (CurrentIdentification == null || !CurrentIdentification.ComparePackets(identification))
                {
                    // assign latest results to access
                    CurrentIdentification = identification;
                    IdentificationRetransCounter = 50;
                    prevConnectionState = true;
                    OnDeviceDiscover();
                }
                else if (!prevConnectionState)
                {
                    prevConnectionState = true;
                    OnDeviceConnection(true);
                }
                return true;
            }
            var error = hidPack as DevComPacketError;
            if (error != null)
            {
                EncounteredValidPacket();

                // Device error packets are surfaced only when DebugLevel > 0. Otherwise they only
                // count as valid traffic.
                if (DevComManagerCore.DebugLevel > 0) OnDeviceErrorInformation(error.ToString());
                return true;
            }
            var message = hidPack as IDevComDataMessage;
            if (message != null)
            {
                EncounteredValidPacket();

                // send this command up for possible responses
                OnReceiveMessage(message);
                return true;
            }
            return false;
        }

        protected void EncounteredValidPacket()
        {
            // Lowers the count by one per valid packet, never below zero.
            if (ErrorCount > 0) ErrorCount--;
        }

        /// <summary>
        /// Base function to generate an error and send it; this places a rate limiter on how many errors we get so as
        /// to cope with the receiving microcontroller.
        /// </summary>
        /// <param name="pack"></param>
        /// <param name="source"></param>
        private void GenerateErrorAndSend(DevComPacketAcknowledgeNegative pack, byte[] source)
        {
            if(!DoHandleErrors) return;
            if (DevComManagerCore.DebugLevel > 0)
            {
                // Hex dump of the received frame: bytes 2, 1, 3 become "02 01 03".
                var sb = new StringBuilder();
                if (source != null && source.Length > 0)
                {
                    for (int i = 0; i < source.Length; i++)
                    {
                        if (i > 0) sb.Append(" ");
                        sb.Append(source[i].ToString("X2"));
                    }
                }

                pack.DebugInfo = sb.ToString();
            }

            // ensure we place just 5 negative acknowledgement messages per distinct burst
            if (ErrorCount >= ErrorQuantityForSilence)
            {
                // Once 5 errors are counted, further errors raise a communication-error
                // notification instead of writing to the device.
                PassthroughTransport?.Invoke(this, DevComPassthroughStatusNotification.GetCommunicationError(DeviceKey, SerialNumber, DeviceName));
                return;
            }
            // Counted even in passive mode, where SendPacket writes nothing.
            ErrorCount++;
            SendPacket(pack);
        }

        private void SendPacket(DevComPacket pack)
        {
            // Passive mode suppresses every ACK and NAK this class would send.
            if(!DevComManagerCore.PassiveMode) WriteBytes(pack);
        }
        #endregion
    }
}
