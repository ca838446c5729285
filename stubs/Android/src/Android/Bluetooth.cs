// Stands in for the Android platform: Android.Bluetooth (classic Bluetooth: the adapter, paired
// devices, discovery broadcasts, RFCOMM sockets whose streams reach the device behind them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Java.Util;
using StandInPhone;

namespace Android.Bluetooth
{
    /// <summary>
    /// The phone's adapter: enabled unless PhoneState.BluetoothEnabled is false; its paired devices
    /// are PhoneState.BluetoothDevices marked Bonded; discovery finds the others.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        /// <summary>How long the inquiry takes to hear each device, and to end.</summary>
        private static readonly TimeSpan InquiryStep = TimeSpan.FromMilliseconds(300);

        private readonly object gate = new object();
        private CancellationTokenSource discovery;

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => PhoneState.BluetoothEnabled;

        public ICollection<BluetoothDevice> BondedDevices => IsEnabled
            ? PhoneState.Devices().Where(d => d.Bonded).Select(d => new BluetoothDevice(d.Address)).ToList()
            : new List<BluetoothDevice>();

        public bool IsDiscovering
        {
            get
            {
                lock (gate)
                {
                    return discovery != null;
                }
            }
        }

        /// <summary>
        /// Starts an inquiry in the background: FOUND for each device in reach
        /// that is not paired, then DISCOVERY_FINISHED (also after CancelDiscovery).
        /// </summary>
        public bool StartDiscovery()
        {
            // No Bluetooth permission is checked anywhere in this stub. On Android 12 and later, a
            // missing BLUETOOTH_SCAN permission makes StartDiscovery throw a SecurityException,
            // and a missing BLUETOOTH_CONNECT permission makes Connect throw one.
            if (!IsEnabled)
            {
                return false;
            }

            lock (gate)
            {
                if (discovery == null)
                {
                    // Android broadcasts ACTION_DISCOVERY_STARTED when an inquiry begins. This
                    // stub sends no such broadcast, so receivers only ever get FOUND and
                    // DISCOVERY_FINISHED.
                    discovery = new CancellationTokenSource();
                    CancellationTokenSource started = discovery;
                    Task.Run(() => Discover(started));
                }
            }

            return true;
        }

        public bool CancelDiscovery()
        {
            if (!IsEnabled)
            {
                return false;
            }

            lock (gate)
            {
                discovery?.Cancel();
                discovery = null;
            }

            return true;
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$"))
            {
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            }

            return new BluetoothDevice(address);
        }

        private void Discover(CancellationTokenSource started)
        {
            Context context = Android.App.Application.Context;
            foreach (PhoneBluetoothDevice device in PhoneState.Devices().Where(d => !d.Bonded))
            {
                if (started.Token.WaitHandle.WaitOne(InquiryStep))
                {
                    break;
                }

                // The FOUND intent here carries only EXTRA_DEVICE. On Android it always also
                // carries EXTRA_CLASS, so code that reads the device class gets nothing from this
                // stub.
                context.SendBroadcast(new Intent(BluetoothDevice.ActionFound)
                    .PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(device.Address)));
            }

            started.Token.WaitHandle.WaitOne(InquiryStep);
            lock (gate)
            {
                if (discovery == started)
                {
                    discovery = null;
                }
            }

            context.SendBroadcast(new Intent(ActionDiscoveryFinished));
        }
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    /// <summary>A remote device by address; what it is comes from PhoneState.BluetoothDevices.</summary>
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>Null for a device the phone does not know or while Bluetooth is off.</summary>
        public string Name => PhoneState.BluetoothEnabled ? PhoneState.FindDevice(Address)?.Name : null;

        public Bond BondState => PhoneState.FindDevice(Address)?.Bonded == true ? Bond.Bonded : Bond.None;

        /// <summary>
        /// The UUID is ignored in this stub, so every service UUID reaches the same link. On
        /// Android the UUID picks the service record found through SDP, and connecting fails when
        /// the device offers no such service.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid)
        {
            return new BluetoothSocket(this);
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothDevice other && other.Address == Address;
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        public override string ToString()
        {
            return Address;
        }
    }

    /// <summary>
    /// An RFCOMM socket. Connect opens the device's link (PhoneBluetoothDevice.Connect);
    /// InputStream reads what the device sends, OutputStream writes to it. A link the device
    /// closes, or Close, ends the connection; reads and writes
    /// then fail with an IOException, as on Android.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private const string ConnectFailed = "read failed, socket might closed or timeout, read ret: -1";

        private readonly object gate = new object();
        private Stream link;
        private bool closed;

        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
            InputStream = new SocketStream(this, reads: true);
            OutputStream = new SocketStream(this, reads: false);
        }

        public BluetoothDevice RemoteDevice { get; }

        public Stream InputStream { get; }

        public Stream OutputStream { get; }

        public void Connect()
        {
            lock (gate)
            {
                if (closed)
                {
                    throw new Java.IO.IOException("socket closed");
                }

                if (link != null)
                {
                    throw new Java.IO.IOException("already connected");
                }
            }

            PhoneBluetoothDevice device = PhoneState.FindDevice(RemoteDevice.Address);
            if (!PhoneState.BluetoothEnabled || device == null)
            {
                throw new Java.IO.IOException(ConnectFailed);
            }

            Stream opened;
            try
            {
                opened = device.Connect();
            }
            catch (System.Exception e)
            {
                throw new Java.IO.IOException(ConnectFailed, e);
            }

            lock (gate)
            {
                if (!closed)
                {
                    link = opened;
                    return;
                }
            }

            opened.Dispose();
            throw new Java.IO.IOException("socket closed");
        }

        public void Close()
        {
            Stream open;
            lock (gate)
            {
                if (closed)
                {
                    return;
                }

                closed = true;
                open = link;
            }

            open?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }

        private Stream Link()
        {
            lock (gate)
            {
                if (closed || link == null)
                {
                    throw new IOException(closed ? "socket closed" : "socket not connected");
                }

                return link;
            }
        }

        /// <summary>The device ended the link: the socket is closed from then on.</summary>
        private void LinkLost()
        {
            lock (gate)
            {
                if (closed)
                {
                    return;
                }

                closed = true;
            }

            link.Dispose();
        }

        private sealed class SocketStream : Stream
        {
            private readonly BluetoothSocket socket;
            private readonly bool reads;

            public SocketStream(BluetoothSocket socket, bool reads)
            {
                this.socket = socket;
                this.reads = reads;
            }

            public override bool CanRead => reads;

            public override bool CanWrite => !reads;

            public override bool CanSeek => false;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!reads)
                {
                    throw new NotSupportedException();
                }

                Stream link = socket.Link();
                int read;
                try
                {
                    read = link.Read(buffer, offset, count);
                }
                catch (System.Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    socket.LinkLost();
                    throw new IOException("bt socket closed, read return: -1", e);
                }

                if (read == 0 && count > 0)
                {
                    socket.LinkLost();
                    throw new IOException("bt socket closed, read return: -1");
                }

                return read;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (reads)
                {
                    throw new NotSupportedException();
                }

                try
                {
                    socket.Link().Write(buffer, offset, count);
                }
                catch (System.Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    socket.LinkLost();
                    throw new IOException("Broken pipe", e);
                }
            }

            public override void Flush()
            {
                if (!reads)
                {
                    socket.Link().Flush();
                }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>Closing either stream closes the socket, as on Android.</summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    socket.Close();
                }

                base.Dispose(disposing);
            }
        }
    }
}
