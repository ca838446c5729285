// Stands in for the Bluetooth flicker fusion device: the device's own framing of the serial
// protocol the phone speaks (start 0x02, end 0x03, 16-bit big-endian sum of [2..Length-4]).
namespace FlickerFusionDeviceStandIn;

/// <summary>One frame from the phone: a message (0x01/0x11), an identification request (0x42),
/// or a frame whose checksum failed.</summary>
internal readonly record struct Frame(byte Command, byte Sequence, byte Id, byte[] Data, bool BadChecksum);

internal static class Frames
{
    public const byte Start = 0x02, End = 0x03, Normal = 0x01, NormalAck = 0x11,
        Identification = 0x42, PositiveAck = 0xE0, NegativeAck = 0x0F, Understood = 0xCC;

    public static readonly byte[] Nak = [Start, NegativeAck, 0x00, End];

    public static ushort Checksum(IReadOnlyList<byte> frame)
    {
        int sum = 0;
        for (int i = 2; i <= frame.Count - 4; i++)
        {
            sum += frame[i];
        }
        return (ushort)sum;
    }

    /// <summary>02 01 SEQ LEN ID data CKH CKL 03</summary>
    public static byte[] Message(byte seq, byte id, byte[] data) =>
        Close([Start, Normal, seq, (byte)data.Length, id, .. data]);

    /// <summary>02 42 SEQ LEN data CKH CKL 03</summary>
    public static byte[] Identify(byte seq, byte[] data) =>
        Close([Start, Identification, seq, (byte)data.Length, .. data]);

    public static byte[] Ack(byte seq) => [Start, PositiveAck, seq, Understood, End];

    private static byte[] Close(List<byte> head)
    {
        head.AddRange([0, 0, End]);
        ushort sum = Checksum(head);
        head[^3] = (byte)(sum >> 8);
        head[^2] = (byte)sum;
        return head.ToArray();
    }
}

/// <summary>Collects bytes from the phone and cuts frames out of them. Junk before a start byte
/// is dropped; a start byte that does not lead to a frame ending in 0x03 is dropped and the
/// search goes on. Acknowledgements from the phone are read and ignored.</summary>
internal sealed class FrameReader
{
    private readonly List<byte> buffer = new();

    public List<Frame> Feed(byte[] bytes, int offset, int count)
    {
        buffer.AddRange(new ArraySegment<byte>(bytes, offset, count));
        var frames = new List<Frame>();
        while (true)
        {
            int start = buffer.IndexOf(Frames.Start);
            if (start < 0)
            {
                buffer.Clear();
                return frames;
            }
            buffer.RemoveRange(0, start);
            if (buffer.Count < 4)
            {
                return frames;
            }

            byte cmd = buffer[1];
            int total = cmd switch
            {
                Frames.Normal or Frames.NormalAck => 8 + buffer[3],
                Frames.Identification => 7 + buffer[3],
                Frames.PositiveAck => 5,
                Frames.NegativeAck => 4,
                _ => -1,
            };
            if (total < 0)
            {
                buffer.RemoveAt(0);
                continue;
            }
            if (buffer.Count < total)
            {
                return frames;
            }
            if (buffer[total - 1] != Frames.End)
            {
                buffer.RemoveAt(0);
                continue;
            }

            var raw = buffer.GetRange(0, total);
            buffer.RemoveRange(0, total);
            if (cmd is Frames.PositiveAck or Frames.NegativeAck)
            {
                continue;
            }

            bool bad = ((raw[total - 3] << 8) | raw[total - 2]) != Frames.Checksum(raw);
            int dataAt = cmd == Frames.Identification ? 4 : 5;
            byte id = cmd == Frames.Identification ? (byte)0 : raw[4];
            frames.Add(new Frame(cmd, raw[2], id, raw.GetRange(dataAt, raw[3]).ToArray(), bad));
        }
    }
}
