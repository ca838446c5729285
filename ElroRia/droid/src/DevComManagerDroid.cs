/*
 * Wraps the phone's Bluetooth adapter for the manager: paired-device listing, discovery and
 * per-device connections. StartDiscover registers a broadcast receiver once; the receiver raises
 * DeviceDiscovered for each found device and, on the adapter's discovery-finished broadcast,
 * unregisters itself and raises DiscoveryFinished. Connect resolves an address, stops any
 * discovery, registers a new BtConnDroid under a fresh key and opens it; Disconnect closes the
 * connection before removing it. Every public member first checks that an adapter exists and is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content;

namespace ElroRia
{
    /// <summary>
    /// The device communication manager of an Android phone: paired devices and discovery through the
    /// Bluetooth adapter, one <see cref="BtConnDroid"/> per connected device.
    /// </summary>
    public class DevComManagerDroid : DevComManagerCore, IDevComMobileManager
    {
        /// <summary>
        /// Guards nextKey and the adds and removes on the manager's device table, so concurrent
        /// Connect calls never share a key.
        /// </summary>
        private readonly object keyGate = new object();
        /// <summary>
        /// Non-null exactly while the receiver is registered; it must be unregistered on
        /// receiverContext, the same context it was registered on.
        /// </summary>
        private DiscoveryReceiver receiver;
        private Context receiverContext;
        /// <summary>
        /// Keys start at 0 and grow by one per Connect, so they never clash with the -1 failure
        /// result.
        /// </summary>
        private int nextKey;

        public event EventHandler<MobileBluetoothDevice> DeviceDiscovered;

        public event EventHandler DiscoveryFinished;

        /// <summary>
        /// Null on a phone without Bluetooth.
        /// </summary>
        private static BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;

        public bool IsBluetoothEnabled => Adapter != null && Adapter.IsEnabled;

        public bool IsDiscovering => Adapter != null && Adapter.IsDiscovering;

        public IEnumerable<MobileBluetoothDevice> GetPairedDevices()
        {
            if (!IsBluetoothEnabled)
            {
                return Enumerable.Empty<MobileBluetoothDevice>();
            }

            // ToList takes a snapshot, so later pairing changes do not alter the returned
            // sequence.
            return Adapter.BondedDevices.Select(d => new MobileBluetoothDevice(d.Address, d.Name, true, false)).ToList();
        }

        public void StartDiscover()
        {
            // A discovery already running is left alone instead of being restarted.
            if (!IsBluetoothEnabled || Adapter.IsDiscovering)
            {
                return;
            }

            // Registered only on the first call after each finished discovery; OnDiscoveryFinished
            // clears it.
            if (receiver == null)
            {
                receiver = new DiscoveryReceiver(this);
                // Falls back to the application context when no activity has been set.
                receiverContext = (Context)DroidAppSpecific.MainActivity ?? Android.App.Application.Context;
                var filter = new IntentFilter(BluetoothDevice.ActionFound);
                filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
                receiverContext.RegisterReceiver(receiver, filter);
            }

            Adapter.StartDiscovery();
        }

        public void CancelDiscover()
        {
            // The adapter then broadcasts DISCOVERY_FINISHED, which raises DiscoveryFinished.
            if (IsBluetoothEnabled)
            {
                Adapter.CancelDiscovery();
            }
        }

        /// <summary>
        /// Returns -1 when Bluetooth is off or the address is malformed; otherwise the key, before
        /// the link is open, since Open connects in the background.
        /// </summary>
        public int Connect(string address)
        {
            if (!IsBluetoothEnabled)
            {
                return -1;
            }

            BluetoothDevice device;
            try
            {
                device = Adapter.GetRemoteDevice(address);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
                return -1;
            }

            // A running inquiry slows the connection down.
            CancelDiscover();
            BtConnDroid connection;
            lock (keyGate)
            {
                // Post-increment: the first call creates key 0 and leaves nextKey at 1.
                connection = new BtConnDroid(nextKey++, device);
                AddDevice(connection);
            }

            connection.Open();
            return connection.DeviceKey;
        }

        public void Disconnect(int deviceKey)
        {
            BtConnDroid connection;
            lock (keyGate)
            {
                // An unknown or already removed key is ignored.
                if (!Devices.TryGetValue(deviceKey, out ManagedConnection found))
                {
                    return;
                }

                connection = (BtConnDroid)found;
            }

            // Closing reports Disconnected before the connection is detached from this manager.
            connection.Close();
            lock (keyGate)
            {
                RemoveDevice(deviceKey);
            }
        }

        public override void Stop()
        {
            CancelDiscover();
            base.Stop();
        }

        /// <summary>
        /// Runs on the main thread from the receiver; unregistering here lets the next
        /// StartDiscover register afresh.
        /// </summary>
        private void OnDiscoveryFinished()
        {
            if (receiver != null)
            {
                receiverContext.UnregisterReceiver(receiver);
                receiver = null;
            }

            DiscoveryFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hears the adapter's discovery broadcasts (delivered on the main thread).
        /// </summary>
        private sealed class DiscoveryReceiver : BroadcastReceiver
        {
            private readonly DevComManagerDroid manager;

            public DiscoveryReceiver(DevComManagerDroid manager)
            {
                this.manager = manager;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothDevice.ActionFound)
                {
                    // Broadcasts without a device extra are skipped.
                    if (intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) is BluetoothDevice device)
                    {
                        manager.DeviceDiscovered?.Invoke(manager, new MobileBluetoothDevice(device.Address, device.Name, device.BondState == Bond.Bonded, true));
                    }
                }
                else if (intent.Action == BluetoothAdapter.ActionDiscoveryFinished)
                {
                    manager.OnDiscoveryFinished();
                }
            }
        }
    }
}
