/*
 * Exercises the ElroRia framing layer byte by byte through a connection whose input and output the
 * test drives directly. Bytes fed through PacketAssembler must be checked, acknowledged,
 * deduplicated and turned into passthrough objects. Messages sent through a manager must appear in
 * Written in wire format. Writes happen only when the test calls TryNextWriteAction, so each test
 * pumps the queue before it reads Written. Only the first test starts a manager, which delivers
 * looped-back frames as ReceiveMessage events.
 */
using System.ComponentModel;
using ElroRia;
using Xunit;
using Kinds = ElroRia.DevComPassthroughStatusNotification.StatusKinds;

namespace FlickerFusionApp.Tests
{
    public class ElroRiaProtocolTests
    {
        /// <summary>Test-only link: written bytes are captured; received bytes are fed by the test.</summary>
        private sealed class LoopConnection : BtConnCore
        {
            /// <summary>
            /// Every frame handed to WriteBytes, in order; Passed holds every passthrough object
            /// the connection raised.
            /// </summary>
            public readonly List<byte[]> Written = new List<byte[]>();
            public readonly List<DevComPassthroughObject> Passed = new List<DevComPassthroughObject>();

            public LoopConnection(int key) : base(key)
            {
                // ioOk is set here because CreateIOHandles is overridden to do nothing.
                ioOk = true;
                PassthroughTransport += (s, e) => Passed.Add(e);
            }

            public bool Feed(params byte[] bytes)
            {
                bool result = false;
                // Only the last byte's result is kept, so true means a frame ended on this call.
                foreach (byte b in bytes) result = PacketAssembler(b);
                return result;
            }

            public void Drop()
            {
                // Clearing the remembered state before reporting the loss makes the next
                // identification reply count as a reconnect (Connected), not a second Discovered.
                prevConnectionState = false;
                OnDeviceConnection(false);
            }

            public IEnumerable<IDevComDataMessage> Delivered => Passed.OfType<DevComPassthroughMessage>().Select(p => p.DataMessage);
            public IEnumerable<Kinds> Statuses => Passed.OfType<DevComPassthroughStatusNotification>().Select(p => p.Kind);

            /// <summary>
            /// With no workers or handles, bytes move only through Feed and TryNextWriteAction.
            /// </summary>
            protected internal override void Start() { }
            protected internal override void Stop() { }
            protected internal override bool WriteBytes(DevComPacket hidPack) => WriteBytes(hidPack.GetRawData());
            protected internal override bool WriteBytes(byte[] array) { Written.Add(array); return true; }
            protected internal override void BackWorkerReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) { }
            protected internal override void BackWorkerReaderDoWork(object sender, DoWorkEventArgs e) { }
            protected internal override void BackWorkerWriterRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) { }
            protected internal override void BackWorkerWriterDoWork(object sender, DoWorkEventArgs e) { }
            protected internal override void CreateIOHandles(bool forceDisconnect = false) { }
        }

        private sealed class TestManager : DevComManagerCore
        {
            public void Add(ManagedConnection connection) => AddDevice(connection);
        }

        /// <summary>02, body, 16-bit big-endian sum of body[1..] (SEQ onwards), 03.</summary>
        private static byte[] Frame(params byte[] body)
        {
            // Example: body 0x01, 0, 0, 0x04 sums to 0+0+4 = 4, written as 0x00 0x04; the command
            // byte is left out of the sum.
            int sum = body.Skip(1).Sum(b => b);
            return new byte[] { 2 }.Concat(body).Concat(new byte[] { (byte)(sum >> 8), (byte)sum, 3 }).ToArray();
        }

        /// <summary>
        /// Body layout: command, sequence, payload length in one byte, message id, payload.
        /// </summary>
        private static byte[] Message(byte command, byte seq, byte id, params byte[] payload) =>
            Frame(new byte[] { command, seq, (byte)payload.Length, id }.Concat(payload).ToArray());

        /// <summary>
        /// Eight ASCII serial bytes, four version numbers, an extra version byte, then the device
        /// name.
        /// </summary>
        private static readonly byte[] IdentityPayload =
            System.Text.Encoding.ASCII.GetBytes("12022ABC").Concat(new byte[] { 1, 24, 3, 15, 7 })
                .Concat(System.Text.Encoding.ASCII.GetBytes("Flicker")).ToArray();

        [Theory]
        [InlineData(-1)]
        [InlineData(300)]
        public void SentMessagesComeBackWithSameIdAndPayload(int length)
        {
            // -1 sends a null payload, which comes back empty; 300 bytes is more than one byte can
            // count, yet must come back whole.
            byte[] payload = length < 0 ? null : Enumerable.Range(0, length).Select(i => (byte)(i % 5)).ToArray();
            var manager = new TestManager();
            var connection = new LoopConnection(7);
            manager.Add(connection);
            var received = new System.Collections.Concurrent.BlockingCollection<DevComPassthroughMessage>();
            manager.ReceiveMessage += (s, e) => received.Add(e);
            // ReceiveMessage needs Start; events may arrive on another thread, hence the blocking
            // collection with a two-second wait.
            manager.Start();
            try
            {
                // Normal messages wait for no ack: the second is written on the next pump.
                Assert.True(manager.SendMessage(7, 0x02, payload));
                Assert.True(manager.SendMessage(7, 0x02, payload));
                connection.TryNextWriteAction();
                connection.TryNextWriteAction();
                Assert.Equal(2, connection.Written.Count);
                // Feeding each written frame back in makes the manager receive its own messages.
                foreach (byte[] frame in connection.Written.ToList()) Assert.True(connection.Feed(frame));

                for (int i = 0; i < 2; i++)
                {
                    Assert.True(received.TryTake(out var message, 2000));
                    Assert.Equal(0x02, message.DataMessage.MessageType);
                    Assert.Equal(payload ?? new byte[0], message.DataMessage.Payload);
                    Assert.Equal(7, message.DeviceKey);
                }
            }
            finally
            {
                manager.Stop();
            }
        }

        [Fact]
        public void SentFramesFollowTheWireFormat()
        {
            var manager = new TestManager();
            var connection = new LoopConnection(1);
            manager.Add(connection);
            manager.SendMessage(1, 0x04);
            // Command 0x11 asks for an acknowledgement; the sequence is 1 after the first
            // message's 0; the checksum is 1+2+3+0x01+0x38 = 63 = 0x003F.
            manager.SendMessage(1, 0x03, DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement, 0x01, 0x38);
            connection.TryNextWriteAction();
            connection.TryNextWriteAction();

            // No payload: command 0x01, sequence 0, length 0, id 0x04, checksum 0x0004.
            Assert.Equal(new byte[] { 2, 0x01, 0, 0, 0x04, 0, 0x04, 3 }, connection.Written[0]);
            Assert.Equal(Message(0x11, 1, 0x03, 0x01, 0x38), connection.Written[1]);
        }

        [Fact]
        public void BadChecksumIsAnsweredWithNakAndNotDelivered()
        {
            var connection = new LoopConnection(1);
            byte[] frame = Message(0x01, 4, 0x10, 0x09, 0x2D);
            // Flipping the low bit of the checksum's low byte makes the sum mismatch.
            frame[frame.Length - 2] ^= 0x01;

            Assert.False(connection.Feed(frame));

            Assert.Equal(new byte[] { 2, 0x0F, 0, 3 }, Assert.Single(connection.Written));
            Assert.Empty(connection.Delivered);
        }

        [Fact]
        public void AckRequestFrameIsAcknowledgedAndDelivered()
        {
            var connection = new LoopConnection(1);

            // Command 0x11 requests an ack: the reply echoes sequence 0x2A, and the payload is
            // still delivered.
            Assert.True(connection.Feed(Message(0x11, 0x2A, 0x11, 1, 0x09, 0x2D)));

            Assert.Equal(new byte[] { 2, 0xE0, 0x2A, 0xCC, 3 }, Assert.Single(connection.Written));
            Assert.Equal(new byte[] { 1, 0x09, 0x2D }, Assert.Single(connection.Delivered).Payload);
        }

        [Fact]
        public void JunkAndSplitReadsStillAssemble()
        {
            var connection = new LoopConnection(1);
            byte[] frame = Message(0x01, 9, 0x10, 0x03, 0x02, 0x03);

            // Junk, including stray start and end values, yields no frame and no NAK.
            Assert.False(connection.Feed(0x55, 0x03, 0x02, 0x77, 0x03, 0x10));
            Assert.False(connection.Feed(frame.Take(6).ToArray()));
            // The split frame completes on its second part; its payload holds 0x03 and 0x02 but is
            // read by length, not cut at those values.
            Assert.True(connection.Feed(frame.Skip(6).ToArray()));
            // Error frames (0xE5) are laid out like normal frames and are taken in too.
            Assert.True(connection.Feed(Message(0xE5, 10, 0x04)));

            // Only the normal frame is delivered; the error frame is accepted but not among
            // Delivered, and nothing is written back.
            Assert.Equal(new byte[] { 0x03, 0x02, 0x03 }, Assert.Single(connection.Delivered).Payload);
            Assert.Empty(connection.Written);
        }

        [Fact]
        public void IdentificationDiscoversThenReconnectsAfterDrop()
        {
            var connection = new LoopConnection(3);
            connection.SendIdentificationPacket();
            connection.TryNextWriteAction();
            // The identification request: command 0x42, sequence 0, length 0, checksum 0, with no
            // id byte.
            Assert.Equal(new byte[] { 2, 0x42, 0, 0, 0, 0, 3 }, Assert.Single(connection.Written));

            // Built with Frame, not Message: the reply has no id byte, so the payload follows the
            // length directly.
            byte[] reply = Frame(new byte[] { 0x42, 5, (byte)IdentityPayload.Length }.Concat(IdentityPayload).ToArray());
            connection.Feed(reply);
            connection.Feed(reply);
            // The repeated reply raises no second Discovered.
            Assert.Equal(new[] { Kinds.Discovered }, connection.Statuses);
            Assert.Equal(("12022ABC", "Flicker", "1.24.3.15", 7),
                (connection.SerialNumber, connection.DeviceName, connection.VersionString, connection.ExtraVersion));

            connection.Drop();
            connection.Feed(reply);

            Assert.Equal(new[] { Kinds.Discovered, Kinds.Disconnected, Kinds.Connected }, connection.Statuses);
            Assert.True(connection.Passed.OfType<DevComPassthroughStatusNotification>().Last().IsConnected);
        }

        [Fact]
        public void BackToBackRepeatIsDeliveredOnce()
        {
            var connection = new LoopConnection(1);
            byte[] frame = Message(0x01, 6, 0x11, 2, 0x09, 0x2D);

            // Resending sequence 6 gives a DuplicateMessage status and no delivery; the same
            // content under sequence 7 is delivered.
            connection.Feed(frame);
            connection.Feed(frame);
            connection.Feed(Message(0x01, 7, 0x11, 2, 0x09, 0x2D));

            Assert.Equal(2, connection.Delivered.Count());
            Assert.Equal(new[] { Kinds.DuplicateMessage }, connection.Statuses);
        }

        [Fact]
        public void VersionStringRoundTrips()
        {
            Assert.Equal("1.24.3.15", new VersionInformation("1.24.3.15").ToString());
        }

        [Fact]
        public void WaitStepNotStartedReadsAsFinished()
        {
            var wait = new DevComBootOperationWait("1", 2000);
            // A wait step that was never started reads as elapsed and 100 percent done.
            Assert.Equal((true, 100), (wait.IsElapsed, wait.GetPercentDone()));
        }
    }
}
