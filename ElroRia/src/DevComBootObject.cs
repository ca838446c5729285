/*
 * Base for every queued boot step, giving each one a process-wide sequence number, a device serial
 * and a ProcessStatus, with helpers that group states into aborting, finished and active views. A
 * step starts in Queued, the enum's first value, and SetAbort moves it to the matching abort
 * state.
 */
using System.Collections.Generic;

namespace ElroRia
{
    public abstract class DevComBootObject
    {
        /// <summary>
        /// The static mutex serialises the shared counter so that concurrent constructors never
        /// hand out the same SequenceId; numbering starts at 1.
        /// </summary>
        private static readonly System.Threading.Mutex MasterSequenceMutex = new System.Threading.Mutex();

        private static int masterSequenceId = 1;
        public enum ProcessStatus
        {
            Queued,
            Active,
            QueuedAbort,
            ActiveAbort,
            Finishing,
            Finished,
            Aborted,
            Failed
        }

        protected DevComBootObject(string deviceSerial)
        {
            DeviceSerial = deviceSerial;
            MasterSequenceMutex.WaitOne();
            SequenceId = masterSequenceId++;
            MasterSequenceMutex.ReleaseMutex();

        }

        public string DeviceSerial { get; private set; }

        public int SequenceId { get; private set; }

        public ProcessStatus CurrentState { get; internal set; }

        internal bool IsAborting => (CurrentState == ProcessStatus.ActiveAbort) || (CurrentState == ProcessStatus.QueuedAbort) || (CurrentState == ProcessStatus.Aborted);

        internal bool IsFinishing => (CurrentState == ProcessStatus.Finishing);

        /// <summary>
        /// Finished also covers the aborting and failed states, so a step counts as finished as
        /// soon as an abort is requested.
        /// </summary>
        internal bool IsFinished => (CurrentState == ProcessStatus.Finished) || IsAborting || IsFailed;

        internal bool IsActive => (CurrentState == ProcessStatus.ActiveAbort) || (CurrentState == ProcessStatus.Active);

        internal bool IsFailed => (CurrentState == ProcessStatus.Failed);

        public virtual int GetPercentDone()
        {
            return 0;
        }

        internal void SetAbort()
        {
            // Only Queued and Active are changed; a step in any other state keeps its state.
            if (CurrentState == ProcessStatus.Queued)
            {
                CurrentState = ProcessStatus.QueuedAbort;
            }
            else if (CurrentState == ProcessStatus.Active)
            {
                CurrentState = ProcessStatus.ActiveAbort;
            }
        }


        internal byte[] EncodedBootSerialNumber(string serialNumber, int whichProcessor)
        {
            return EncodedBootSerialNumber(DevComPacketIdentification.EncodeSerialNumber(serialNumber), whichProcessor);
        }

        internal byte[] EncodedBootSerialNumber(byte[] serialNumber, int whichProcessor)
        {
            var returnArray = new List<byte>();

            returnArray.AddRange(serialNumber);
            // Only the low byte of the processor index is appended, so 257 encodes as 0x01.
            returnArray.Add((byte)(whichProcessor & 0xFF));

            return returnArray.ToArray();
        }
    }
}
