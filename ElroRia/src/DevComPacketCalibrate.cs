using System;
using System.Text;

namespace ElroRia
{
    /// <summary>
    /// Enters or leaves calibration mode: "02 CA SEQ LEN ID name CKH CKL 03" with ID 1 to enter and 0
    /// to leave, and the device name in ASCII.
    /// </summary>
    internal sealed class DevComPacketCalibrate : DevComPacket
    {
        public DevComPacketCalibrate(bool isEnter, string deviceName)
        {
            IsEnter = isEnter;
            prePackageData = Encoding.ASCII.GetBytes(deviceName ?? string.Empty);
        }

        public override String PacketTypeName => "Calibrate";

        public bool IsEnter { get; private set; }

        internal override void AssignSequence(int nextSequence)
        {
            base.AssignSequence(nextSequence);
            data = DevComPacketMessage.BuildFrame(
                new byte[] { DefinePacketStart, DefineCommandCalibrationMessage, (byte)nextSequence, (byte)prePackageData.Length, (byte)(IsEnter ? 1 : 0) },
                prePackageData);
        }
    }
}
