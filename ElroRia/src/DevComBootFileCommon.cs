/*
 * Base for boot steps that transfer a file, tracking progress as lines sent against a total and
 * building the enter, abort and exit boot packets around a reference serial. The reference serial
 * is fixed at construction from the device serial and processor index. ShouldAbandon turns an
 * abort whose progress has stalled into a signal to give up.
 */
using System;


namespace ElroRia
{
    public abstract class DevComBootFileCommon : DevComBootObject
    {
        private int myAbandonTicks;

        private int myAbandonPercent;

        private bool myAbandonActive;

        protected DevComBootFileCommon(string deviceSerial, int whichProcessor)
            : base(deviceSerial)
        {
            ReferenceSerial = EncodedBootSerialNumber(deviceSerial, whichProcessor);
        }

        public byte[] ReferenceSerial { get; private set; }

        public int ReferenceLine { get; protected set; }

        public int TotalLines { get; protected set; }

        /// <summary>
        /// Reading this has side effects: while aborting, the first read records the current
        /// percentage, each later read with the same percentage adds a tick, and a change
        /// deactivates tracking so the next read starts over; it turns true after 51 unchanged
        /// reads.
        /// </summary>
        public bool ShouldAbandon
        {
            get
            {
                if (IsAborting)
                {
                    if (!myAbandonActive)
                    {
                        myAbandonActive = true;
                        myAbandonPercent = GetPercentDone();
                        myAbandonTicks = 0;
                    }
                    else
                    {
                        if (myAbandonPercent == GetPercentDone())
                        {
                            myAbandonTicks++;
                        }
                        else
                        {
                            myAbandonActive = false;
                        }

                        if (myAbandonTicks > 50)
                        {
                            return true;
                        }
                    }
                }


                return false;
            }
        }

        public override int GetPercentDone()
        {
            Int32 a = ReferenceLine;
            Int32 b = TotalLines;
            if ((a < 0) || (b <= 0))
            {
                return 0;
            }

            return Convert.ToInt32(Math.Floor((Double)a / (Double)b * (Double)100));
        }

        internal DevComPacketBoot GetEnterMessage()
        {
            // Entering requires an acknowledgement, while the abort and exit packets below use
            // normal handling.
            return new DevComPacketBoot(
                DevComPacketBoot.EntryExitMessageType.Enter,
                ReferenceSerial,
                DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement);
        }

        internal virtual DevComPacket GetAbortMessage()
        {
            return new DevComPacketBoot(
                DevComPacketBoot.EntryExitMessageType.Abort,
                ReferenceSerial,
                DevComManagerCore.AcknowledgementHandling.Normal);
        }

        internal virtual DevComPacket GetCommitMessage()
        {
            return new DevComPacketBoot(
                DevComPacketBoot.EntryExitMessageType.Exit,
                ReferenceSerial,
                DevComManagerCore.AcknowledgementHandling.Normal);
        }
    }
}
