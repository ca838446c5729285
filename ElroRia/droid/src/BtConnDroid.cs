using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;

namespace ElroRia
{
    /// <summary>
    /// A connection to one device over a classic Bluetooth RFCOMM socket (serial port profile). The
    /// reader worker feeds every received byte to the packet assembler; the writer worker sends the
    /// queued packets and repeats the identification request until the device answers.
    /// </summary>
    public class BtConnDroid : BtConnCore
    {
        /// <summary>
        /// Serial port profile.
        /// </summary>
        private static readonly UUID SppUuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// Identification requests sent before a silent device counts as a failed connection.
        /// </summary>
        private const int IdentificationAttempts = 10;

        private readonly BluetoothDevice device;
        private readonly object linkGate = new object();
        private BluetoothSocket socket;
        private bool stopping;

        public BtConnDroid(int myRefKey, BluetoothDevice device)
            : base(myRefKey)
        {
            this.device = device;
        }

        /// <summary>
        /// Opens the link in the background.
        /// </summary>
        public void Open()
        {
            Start();
        }

        /// <summary>
        /// Closes the link; it reports Disconnected.
        /// </summary>
        public void Close()
        {
            Stop();
        }

        protected override void Start()
        {
            stopping = false;
            // Connect blocks until the device answers or the attempt times out, so it runs off the
            // caller's (UI) thread.
            Task.Run(() => CreateIOHandles());
        }

        protected override void Stop()
        {
            bool wasOpen;
            lock (linkGate)
            {
                stopping = true;
                wasOpen = ioOk;
                ioOk = false;
                prevConnectionState = false;
                CloseSocket();
            }

            BackWorkerRead.CancelAsync();
            BackWorkerWrite.CancelAsync();
            if (wasOpen)
            {
                OnDeviceConnection(false);
            }
        }

        protected override void CreateIOHandles(bool forceDisconnect = false)
        {
            lock (linkGate)
            {
                if (ioOk && !forceDisconnect)
                {
                    return;
                }

                ioOk = false;
                prevConnectionState = false;
                CloseSocket();
            }

            // The workers of a previous link end once its socket is closed.
            SpinWait.SpinUntil(() => !BackWorkerRead.IsBusy && !BackWorkerWrite.IsBusy, 2000);
            OnDeviceConnecting();
            BluetoothSocket opened = null;
            try
            {
                opened = device.CreateRfcommSocketToServiceRecord(SppUuid);
                opened.Connect();
            }
            catch (Exception)
            {
                opened?.Close();
                OnDeviceConnectionFailed();
                return;
            }

            lock (linkGate)
            {
                if (stopping)
                {
                    opened.Close();
                    return;
                }

                socket = opened;
                byteBuffer.Clear();
                ioOk = true;
                SendIdentificationPacket();
                BackWorkerRead.RunWorkerAsync(opened);
                BackWorkerWrite.RunWorkerAsync(opened);
            }
        }

        protected override bool WriteBytes(DevComPacket hidPack)
        {
            return WriteBytes(hidPack.GetRawData());
        }

        protected override bool WriteBytes(byte[] array)
        {
            BluetoothSocket current = socket;
            if (current == null)
            {
                return false;
            }

            writeMutex.WaitOne();
            try
            {
                current.OutputStream.Write(array, 0, array.Length);
                current.OutputStream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                writeMutex.ReleaseMutex();
            }
        }

        protected override void BackWorkerReaderDoWork(object sender, DoWorkEventArgs e)
        {
            var link = (BluetoothSocket)e.Argument;
            byte[] buffer = new byte[256];
            try
            {
                while (!BackWorkerRead.CancellationPending)
                {
                    int count = link.InputStream.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < count; i++)
                    {
                        PacketAssembler(buffer[i]);
                    }
                }
            }
            catch (Exception)
            {
                LinkLost(link);
            }
        }

        protected override void BackWorkerReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected override void BackWorkerWriterDoWork(object sender, DoWorkEventArgs e)
        {
            var link = (BluetoothSocket)e.Argument;
            int identificationsSent = 1;
            DateTime lastIdentification = DateTime.UtcNow;
            while (!BackWorkerWrite.CancellationPending && ioOk && socket == link)
            {
                // prevConnectionState turns true once the device has answered identification.
                if (!prevConnectionState && (DateTime.UtcNow - lastIdentification).TotalMilliseconds >= IdentificationRetransTime)
                {
                    if (identificationsSent >= IdentificationAttempts)
                    {
                        IdentificationFailed(link);
                        return;
                    }

                    SendIdentificationPacket();
                    identificationsSent++;
                    lastIdentification = DateTime.UtcNow;
                }

                TryNextWriteAction();
                Thread.Sleep(1);
            }
        }

        protected override void BackWorkerWriterRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The device went away (or closed the link): the socket is dropped and Disconnected reported.
        /// </summary>
        private void LinkLost(BluetoothSocket link)
        {
            lock (linkGate)
            {
                if (stopping || socket != link)
                {
                    return;
                }

                ioOk = false;
                prevConnectionState = false;
                CloseSocket();
            }

            OnDeviceConnection(false);
        }

        /// <summary>
        /// The link opened but the device never answered identification: not one of ours.
        /// </summary>
        private void IdentificationFailed(BluetoothSocket link)
        {
            lock (linkGate)
            {
                if (stopping || socket != link)
                {
                    return;
                }

                ioOk = false;
                CloseSocket();
            }

            OnDeviceConnectionFailed();
        }

        private void CloseSocket()
        {
            try
            {
                socket?.Close();
            }
            catch (Exception)
            {
            }

            socket = null;
        }
    }
}
