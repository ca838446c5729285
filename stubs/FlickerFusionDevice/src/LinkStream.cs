// Stands in for the Bluetooth flicker fusion device: the phone's end of the in-memory link to
// it (what an RFCOMM socket's streams would be). Read blocks until the device sends or the link
// closes (then 0); Write hands the bytes to the device; Dispose closes the link.
namespace FlickerFusionDeviceStandIn;

internal sealed class LinkStream : Stream
{
    private readonly FlickerFusionDevice device;
    private readonly Queue<byte> incoming = new();
    private bool closed;

    internal LinkStream(FlickerFusionDevice device) => this.device = device;

    /// <summary>Device to phone.</summary>
    internal void Deliver(byte[] frame)
    {
        lock (incoming)
        {
            if (closed)
            {
                return;
            }
            foreach (var b in frame)
            {
                incoming.Enqueue(b);
            }
            Monitor.PulseAll(incoming);
        }
    }

    internal void Shut()
    {
        lock (incoming)
        {
            closed = true;
            Monitor.PulseAll(incoming);
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        lock (incoming)
        {
            while (count > 0 && incoming.Count == 0 && !closed)
            {
                Monitor.Wait(incoming);
            }
            int n = 0;
            while (n < count && incoming.Count > 0)
            {
                buffer[offset + n++] = incoming.Dequeue();
            }
            return n;
        }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        lock (incoming)
        {
            if (closed)
            {
                throw new IOException("The link to the device is closed.");
            }
        }
        device.Received(this, buffer, offset, count);
    }

    // Stream's default async methods serialise reads and writes on one semaphore, which would
    // let a waiting read block every write of a duplex link.
    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) =>
        Task.Run(() => Read(buffer, offset, count), token);

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
    {
        Write(buffer, offset, count);
        return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
        Shut();
        device.Closed(this);
        base.Dispose(disposing);
    }

    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override void Flush() { }
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
