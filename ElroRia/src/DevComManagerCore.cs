/*
 * Keeps a dictionary of device connections keyed by integer and routes outgoing packets to one
 * key, to every device with a given serial number, or to all devices. Incoming passthrough objects
 * raised by each connection are queued by the transport handler and drained by one background
 * worker loop, which turns them into ReceiveMessage, DeviceStatusNotification or
 * ExceptionNotification events. Start must run before queued items are delivered, and Stop halts
 * every connection and ends that loop. Derived classes fill the dictionary through AddDevice and
 * RemoveDevice, which attach or detach the handler and push the current SendDelay. The debug level
 * and passive flag are static, so every instance shares them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace ElroRia
{
    public abstract class DevComManagerCore : IDisposable
    {
        public delegate void DcDeviceStatusNotification(object sender, DevComPassthroughStatusNotification e);

        public delegate void DcExceptionNotification(object sender, ExceptionNotification e);

        public delegate void DcReceiveMessage(object sender, DevComPassthroughMessage e);

        /// <summary>
        /// Holds 0 to 3 as set by DebugingLevel; FullPassive is stored as 3 together with
        /// PassiveMode, not as 4.
        /// </summary>
        internal static int DebugLevel;

        internal static bool PassiveMode;

        /// <summary>
        /// Filled from connection event threads by EnqueuePassthrough and emptied only by the
        /// worker loop, in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<DevComPassthroughObject> myPassthroughObjects = new ConcurrentQueue<DevComPassthroughObject>();
        /// <summary>
        /// Guards both enqueue and dequeue; a Mutex must be released by the thread that acquired
        /// it, so each WaitOne is paired with ReleaseMutex inside the same method.
        /// </summary>
        private readonly Mutex myPassthroughMutex = new Mutex();
        private BackgroundWorker myEventHandlerBackgroundWorker;
        /// <summary>
        /// Loop flag for the worker: Start sets it true before launching, Stop sets it false so the
        /// loop exits on its next check.
        /// </summary>
        private bool myPassThroughControl = true;
        private int mySendDelay;

        protected DevComManagerCore()
        {
        }

        public DebugLevels DebugingLevel
        {
            get
            {
                // Any stored level other than 1, 2 or 3 reads back as None; level 3 reads as
                // FullPassive only while PassiveMode is set.
                switch (DebugLevel)
                {
                    default:
                        return DebugLevels.None;
                    case 1:
                        return DebugLevels.Level1;
                    case 2:
                        return DebugLevels.Level2;
                    case 3:
                        if (!PassiveMode)
                        {
                            return DebugLevels.Level3;
                        }

                        return DebugLevels.FullPassive;
                }
            }

            set
            {
                // Setting FullPassive stores level 3 plus the passive flag, so it reads back as
                // FullPassive; None and any undefined cast value reset both to 0 and false.
                switch (value)
                {
                    case DebugLevels.Level1:
                        DebugLevel = 1;
                        PassiveMode = false;
                        break;
                    case DebugLevels.Level2:
                        DebugLevel = 2;
                        PassiveMode = false;
                        break;
                    case DebugLevels.Level3:
                        DebugLevel = 3;
                        PassiveMode = false;
                        break;
                    case DebugLevels.FullPassive:
                        DebugLevel = 3;
                        PassiveMode = true;
                        break;
                    default:
                        DebugLevel = 0;
                        PassiveMode = false;
                        break;
                }
            }
        }

        public int DeviceCount
        {
            get { return Devices.Count; }
        }

        public IEnumerable<int> DeviceKeys
        {
            // Returns a copy of the keys taken at call time, so a later AddDevice or RemoveDevice
            // does not change an enumeration already handed out.
            get { return Devices.Keys.ToArray(); }
        }

        public int SendDelay
        {
            get { return mySendDelay; }
            set
            {
                // Clamps to 0 through 500, for example 750 becomes 500 and -5 becomes 0;
                // connections are updated only when the clamped value differs from the stored one.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 500)
                {
                    value = 500;
                }
                if (!mySendDelay.Equals(value))
                {
                    mySendDelay = value;
                    // Existing connections get the new delay here; devices added later pick it up
                    // in AddDevice.
                    foreach (ManagedConnection dcActive in Devices.Values)
                    {
                        dcActive.SendDelay = value;
                    }
                }
            }
        }

        ~DevComManagerCore()
        {
            Dispose(false);
        } // End Finalize()

        public event DcReceiveMessage ReceiveMessage;
        public event DcDeviceStatusNotification DeviceStatusNotification;
        public event DcExceptionNotification ExceptionNotification;

        public virtual void Start()
        {
            // A second Start while a worker exists does nothing, so only one loop drains the
            // queue.
            if (myEventHandlerBackgroundWorker == null)
            {
                myEventHandlerBackgroundWorker = new BackgroundWorker();
                myEventHandlerBackgroundWorker.DoWork += EventHandlerBackgroundWorkerDoWork;
                // Set before RunWorkerAsync so the loop condition already holds on its first
                // check.
                myPassThroughControl = true;
                myEventHandlerBackgroundWorker.RunWorkerAsync();
            }
        }

        public virtual void Stop()
        {
            // Stops each connection but leaves it in Devices, so keys and getters still answer
            // after Stop.
            foreach (int dcActive in Devices.Keys)
            {
                Devices[dcActive].Stop();
            }

            myPassThroughControl = false;
            if (myEventHandlerBackgroundWorker != null)
            {
                // Dropping the reference also ends the running loop, since it compares its sender
                // with this field.
                myEventHandlerBackgroundWorker.DoWork -= EventHandlerBackgroundWorkerDoWork;
                myEventHandlerBackgroundWorker = null;
            }
        }

        public bool SendMessage(int deviceKey, int messageId, params byte[] payloadBytes)
        {
            // These shorter overloads default to AcknowledgementHandling.Normal.
            return SendMessage(deviceKey, messageId, AcknowledgementHandling.Normal, payloadBytes);
        }

        public bool SendMessage(int deviceKey, int messageId, AcknowledgementHandling ackHandle, params byte[] payloadBytes)
        {
            DevComPacketMessage hidPack = new DevComPacketMessage(messageId, payloadBytes, ackHandle);
            return WritePacket(deviceKey, hidPack);
        }

        public bool SendMessage(string serialNumber, int messageId, params byte[] payloadBytes)
        {
            return SendMessage(serialNumber, messageId, AcknowledgementHandling.Normal, payloadBytes);
        }

        public bool SendMessage(string serialNumber, int messageId, AcknowledgementHandling ackHandle, params byte[] payloadBytes)
        {
            // Starts true and uses &=, which does not short-circuit, so every matching device is
            // written even after a failure; no match gives true with nothing sent.
            bool retVal = true;
            foreach (int devInt in GetDeviceKeys(serialNumber))
            {
                retVal &= SendMessage(devInt, messageId, ackHandle, payloadBytes);
            }

            return retVal;
        }

        public bool SendBroadcastMessage(int messageId, params byte[] payloadBytes)
        {
            return SendBroadcastMessage(messageId, AcknowledgementHandling.Normal, payloadBytes);
        }

        public bool SendBroadcastMessage(int messageId, AcknowledgementHandling ackHandle, params byte[] payloadBytes)
        {
            DevComPacketMessage hidPack = new DevComPacketMessage(messageId, payloadBytes, ackHandle);
            // Goes to every key in Devices; the result is true only if each write succeeded, and
            // true when no devices exist.
            return WritePacket(hidPack);
        }

        public DateTime GetLastRead(string serialNumber)
        {
            // Returns the first matching device's time; DateTime.MinValue when the serial matches
            // nothing, including the value GetDeviceKeys treats as broadcast.
            foreach (int devKey in GetDeviceKeys(serialNumber))
            {
                // only one should exist. broadcast messages go to all.
                return Devices[devKey].LastReadTime;
            }

            return DateTime.MinValue;
        }

        public DateTime GetLastWrite(string serialNumber)
        {
            foreach (int devKey in GetDeviceKeys(serialNumber))
            {
                // only one should exist. broadcast messages go to all.
                return Devices[devKey].LastWriteTime;
            }

            return DateTime.MinValue;
        }

        public string GetDeviceName(int deviceKey)
        {
            // These per-key getters return a default for an unknown key: empty string, null or 0.
            if (Devices.ContainsKey(deviceKey))
            {
                return Devices[deviceKey].DeviceName;
            }

            return string.Empty;
        }

        public VersionInformation GetVersionInfo(int deviceKey)
        {
            if (Devices.ContainsKey(deviceKey))
            {
                return Devices[deviceKey].VersionInfo;
            }

            return null;
        }

        public int GetExtraVersion(int deviceKey)
        {
            if (Devices.ContainsKey(deviceKey))
            {
                return Devices[deviceKey].ExtraVersion;
            }

            return 0;
        }

        public string GetVersionString(int deviceKey)
        {
            if (Devices.ContainsKey(deviceKey))
            {
                return Devices[deviceKey].VersionString;
            }

            return string.Empty;
        }

        public string GetSerialNumber(int deviceKey)
        {
            if (Devices.ContainsKey(deviceKey))
            {
                return Devices[deviceKey].SerialNumber;
            }

            // An unknown key yields the same string GetDeviceKeys answers with no keys, so passing
            // it back sends nothing.
            return "99999BBB";
        }

        public IEnumerable<int> GetDeviceKeys(string serialNumber)
        {
            List<int> dKeys = new List<int>();
            // Checked before the scan, so a device reporting this serial is never matched by it.
            if (serialNumber == "99999BBB")
            {
                // broadcast message, no devkeys
                return dKeys;
            }

            foreach (KeyValuePair<int, ManagedConnection> device in Devices)
            {
                if (device.Value.SerialNumber == serialNumber)
                {
                    dKeys.Add(device.Key);
                }
            }

            return dKeys;
        }

        public bool GetConnectionState(int deviceKey)
        {
            if (!Devices.ContainsKey(deviceKey))
            {
                return false;
            }

            // Connected means the key is present and its connection is not flagged Disconnected.
            return !Devices[deviceKey].Disconnected;
        }

        public bool? GetIsBluetoothConnection(int deviceKey)
        {
            if (!Devices.ContainsKey(deviceKey))
            {
                return null;
            }

            // Three results: null for an unknown key, true when the connection is a BtConnCore,
            // false for any other connection type.
            if (Devices[deviceKey] is BtConnCore)
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal bool WritePacket(DevComPacket hidPack)
        {
            bool retVal = true;
            // Writes to each device with a non-short-circuiting &=, so one failure does not skip
            // the rest.
            foreach (int deviceKey in Devices.Keys)
            {
                retVal &= WritePacket(deviceKey, hidPack);
            }

            return retVal;
        }

        internal bool WritePacket(int whichDevice, DevComPacket hidPack)
        {
            // The && short-circuits, so an unknown key returns false without touching any
            // connection.
            return Devices.ContainsKey(whichDevice) && Devices[whichDevice].WritePacket(hidPack);
        }

        internal bool WritePacket(string serialNumber, DevComPacket hidPack)
        {
            bool retVal = true;
            foreach (int devInt in GetDeviceKeys(serialNumber))
            {
                retVal &= WritePacket(devInt, hidPack);
            }

            return retVal;
        }

        internal virtual bool SubmitBootLoader(DevComBootFileCommon bootObjectFile)
        {
            // The base returns false; derived managers that support boot loading override it.
            return false;
        }

        internal void CalibrationModeTransmit(int whichDevice, bool isEnter)
        {
            // Sends nothing for an unknown key; the write result is not returned to the caller.
            if (Devices.ContainsKey(whichDevice))
            {
                DevComPacketCalibrate cal = new DevComPacketCalibrate(isEnter, Devices[whichDevice].DeviceName);
                WritePacket(whichDevice, cal);
            }
        }

        protected internal void PassthroughTransportHandler(object sender, DevComPassthroughObject e)
        {
            // Subscribed in AddDevice and raised on the connection's own thread; it only enqueues,
            // so events are raised later on the worker thread.
            EnqueuePassthrough(e);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes the mutex whether called from Dispose or the finalizer.
            myPassthroughMutex.Dispose();
        }

        /// <summary>
        /// Keyed by each connection's DeviceKey; Dictionary.Add throws on a duplicate key.
        /// </summary>
        protected internal Dictionary<int, ManagedConnection> Devices = new Dictionary<int, ManagedConnection>();

        protected void AddDevice(ManagedConnection mc)
        {
            // The handler is attached and the delay pushed before insertion, so the connection is
            // wired up by the time it appears in Devices.
            mc.PassthroughTransport += PassthroughTransportHandler;
            mc.SendDelay = SendDelay;
            Devices.Add(mc.DeviceKey, mc);
        }

        protected void RemoveDevice(int deviceKey)
        {
            if (Devices.ContainsKey(deviceKey))
            {
                // Detached before removal so the removed connection no longer feeds the queue.
                Devices[deviceKey].PassthroughTransport -= PassthroughTransportHandler;
                Devices.Remove(deviceKey);
            }
        }

        protected void SendNotification(DevComPassthroughStatusNotification notice)
        {
            if (notice == null)
            {
                return;
            }

            // Exceptions from subscribers are turned into an ExceptionNotification instead of
            // escaping into the worker loop.
            try
            {
                DeviceStatusNotification?.Invoke(this, notice);
            }
            catch (Exception ex)
            {
                // ok, unable to raise event or handle in form. something has gone wrong.                
                SubmitException(new ExceptionNotification(ex, "Event invocation - DeviceStatusNotification"));
            }
        }

        protected void RemoveDevice(string serialNumber)
        {
            // Iterates a copy of the keys because RemoveDevice changes the dictionary, which would
            // make enumerating Keys directly throw; every device with that serial is removed.
            foreach (int devKey in Devices.Keys.ToList())
            {
                // we need to remove only this device based on S/N
                if (Devices[devKey].SerialNumber == serialNumber)
                {
                    RemoveDevice(devKey);
                }
            }
        }

        protected void SubmitException(ExceptionNotification notification)
        {
            if (notification == null)
            {
                return;
            }

            // Fire and Forget event
            try
            {
                ExceptionNotification?.Invoke(this, notification);
            }
            catch
            {
                // Nothing to catch here. just stop this event invocation.
            }
        }

        private void EnqueuePassthrough(DevComPassthroughObject dcPass)
        {
            // Null items are dropped here, so the loop never dequeues null from a real entry.
            if (dcPass == null)
            {
                return;
            }

            myPassthroughMutex.WaitOne();
            myPassthroughObjects.Enqueue(dcPass);
            myPassthroughMutex.ReleaseMutex();
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread, so ReceiveMessage and DeviceStatusNotification are
        /// raised there and not on the caller's thread. Handlers that touch UI must marshal the
        /// call themselves. The loop ends when Stop clears myPassThroughControl or drops this
        /// worker, so a worker that Stop and a quick Start replaced does not run on.
        /// </summary>
        private void EventHandlerBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            while (myPassThroughControl && sender == myEventHandlerBackgroundWorker)
            {
                DevComPassthroughObject dcPass = null;
                // Dequeues under the same mutex as enqueue; dcPass stays null when the queue is
                // empty.
                myPassthroughMutex.WaitOne();
                if (!myPassthroughObjects.IsEmpty)
                {
                    myPassthroughObjects.TryDequeue(out dcPass);
                }

                myPassthroughMutex.ReleaseMutex();

                if (dcPass == null)
                {
                    // With nothing queued the loop polls every 10 ms, so an item can wait up to
                    // about that long before its event fires.
                    Thread.Sleep(10);
                }
                else
                {
                    // Status notifications go through SendNotification, which handles its own
                    // exceptions; messages are raised directly below with their own catch.
                    if (dcPass is DevComPassthroughStatusNotification)
                    {
                        SendNotification((DevComPassthroughStatusNotification)dcPass);
                    }

                    if (dcPass is DevComPassthroughMessage)
                    {
                        // fire and forget event handler
                        try
                        {
                            ReceiveMessage?.Invoke(this, (DevComPassthroughMessage)dcPass);
                        }
                        catch (Exception ex)
                        {
                            // ok, unable to raise event or handle in form. something has gone wrong.                
                            SubmitException(new ExceptionNotification(ex, "Event invocation - ReceiveMessage"));
                        }
                    }
                }
            }

            // Yields the rest of the time slice before the worker completes.
            Thread.Sleep(0);
        }

        /// <summary>
        /// Passed into DevComPacketMessage with the message id and payload.
        /// </summary>
        public enum AcknowledgementHandling
        {
            Normal = 0,
            RequireAcknowledgement = 1,
            SpecialMode = 2
        }

        /// <summary>
        /// FullPassive is never stored as 4; the DebugingLevel setter maps it to level 3 with
        /// PassiveMode set.
        /// </summary>
        public enum DebugLevels
        {
            None = 0,
            Level1 = 1,
            Level2 = 2,
            Level3 = 3,
            FullPassive = 4
        }
    }
}
