// Stands in for the Bluetooth flicker fusion device: it answers identification, flashes at the
// rate it is sent, sweeps for the flicker and fusion tasks, reports its rate, and has two
// buttons pressed by a command or by a simulated subject with a set threshold.
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace FlickerFusionDeviceStandIn;

public sealed class FlickerFusionDevice
{
    // Message ids (one byte at frame index 4), the same as the app's DevComPassMessages.
    private const byte ResetDevice = 0x01, StartFlash = 0x02, ChangeFrequency = 0x03, StopFlash = 0x04,
        StartFlickerTask = 0x05, StartFusionTask = 0x06, TargetUpdate = 0x10, ButtonPress = 0x11, TimeOut = 0x12;

    private const int TickMs = 50;          // sweep step
    private const int ReportMs = 200;       // TargetUpdate interval while sweeping
    private const int ReactionMs = 300;     // simulated subject's delay while steadily flashing
    private const double LowestHz = 1, HighestHz = 100, HzPerCount = 0.0149;

    private enum Mode { Idle, Steady, SweepDown, SweepUp }

    private readonly object gate = new();
    private readonly byte[] identity;
    private readonly Timer tick, reaction;
    private LinkStream link;
    private FrameReader reader;
    private byte sequence;
    private Mode mode;
    private double rate, sweepHzPerSecond, sinceReportMs;
    private long lastTick;
    private bool reactionDue, buttonsControlRate;
    private int lastButton;
    private double? lastPressRate;

    public FlickerFusionDevice(string name = "12022ABC", string address = "00:12:02:2A:BC:01", string serial = "12022ABC")
    {
        Name = name;
        Address = address;
        // serial[8 ASCII] | MicroId Year Month Day | ExtraVersion | name ASCII
        identity = [.. Encoding.ASCII.GetBytes(serial.PadRight(8)[..8]), 1, 24, 6, 15, 1, .. Encoding.ASCII.GetBytes(name)];
        tick = new Timer(_ => Tick());
        reaction = new Timer(_ => React());
    }

    public string Name { get; }
    public string Address { get; }
    public event Action<string> Log;

    /// <summary>When set, a simulated subject presses the buttons (see React and Tick).</summary>
    public double? SimulatedThresholdHz { get; set; }

    public double? FlashingRateHz { get { lock (gate) return mode == Mode.Idle ? null : rate; } }

    public bool IsLinked { get { lock (gate) return link != null; } }

    /// <summary>Opens the link and returns the phone's end; a new link replaces the old one.</summary>
    public Stream Connect()
    {
        LinkStream old, created;
        lock (gate)
        {
            old = link;
            link = created = new LinkStream(this);
            reader = new FrameReader();
            Stop(null);
            Say("linked");
        }
        old?.Shut();
        return created;
    }

    /// <summary>1 flicker/decrease, 2 fusion/increase.</summary>
    public void PressButton(int button)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(button, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(button, 2);
        lock (gate)
        {
            Press(button);
        }
    }

    internal void Closed(LinkStream closed)
    {
        lock (gate)
        {
            if (link != closed)
            {
                return;
            }
            link = null;
            Stop("link closed");
        }
    }

    internal void Received(LinkStream from, byte[] bytes, int offset, int count)
    {
        lock (gate)
        {
            if (from != link)
            {
                return;
            }
            foreach (var frame in reader.Feed(bytes, offset, count))
            {
                if (frame.BadChecksum)
                {
                    link.Deliver(Frames.Nak);
                    Say("bad checksum, NAK sent");
                }
                else if (frame.Command == Frames.Identification)
                {
                    link.Deliver(Frames.Identify(++sequence, identity));
                    Say("identified");
                }
                else
                {
                    if (frame.Command == Frames.NormalAck)
                    {
                        link.Deliver(Frames.Ack(frame.Sequence));
                    }
                    Apply(frame.Id, frame.Data);
                }
            }
        }
    }

    private void Apply(byte id, byte[] data)
    {
        switch (id)
        {
            case ResetDevice:
            case StopFlash:
                Stop("stopped");
                break;
            case StartFlash when data.Length >= 4:
                // data: stimulus, luminance, tenths of Hz (2 bytes), sweep byte (unused here)
                buttonsControlRate = false;
                lastPressRate = null;
                Flash(Hz(data, 2));
                break;
            case ChangeFrequency when data.Length >= 2:
                if (mode == Mode.Idle)
                {
                    Say("frequency change ignored: not flashing");
                }
                else if (mode == Mode.Steady)
                {
                    Flash(Hz(data, 0));
                }
                else
                {
                    rate = Hz(data, 0);
                    Report();
                }
                break;
            case StartFlickerTask when data.Length >= 4:
            case StartFusionTask when data.Length >= 4:
                // Sweep byte 1..4 = 0.5/1/2/4 Hz per second; anything else is taken as 1 Hz/s.
                byte sweep = data.Length > 4 ? data[4] : (byte)0;
                sweepHzPerSecond = sweep is >= 1 and <= 4 ? 0.5 * (1 << (sweep - 1)) : 1;
                mode = id == StartFlickerTask ? Mode.SweepDown : Mode.SweepUp;
                rate = Hz(data, 2);
                reactionDue = false;
                lastTick = Stopwatch.GetTimestamp();
                sinceReportMs = 0;
                Report();
                Say($"sweeping {(mode == Mode.SweepDown ? "down" : "up")} from {F(rate)} Hz at {F(sweepHzPerSecond)} Hz/s");
                tick.Change(TickMs, TickMs);
                break;
            default:
                Say($"message 0x{id:X2} ignored");
                break;
        }
    }

    private void Flash(double hz)
    {
        // A rate sent after the subject's press shows which way the app took that button.
        if (lastPressRate is double pressed && hz != pressed)
        {
            buttonsControlRate = (hz > pressed) == (lastButton == 2);
        }
        lastPressRate = null;
        mode = Mode.Steady;
        rate = hz;
        tick.Change(Timeout.Infinite, Timeout.Infinite);
        Report();
        Say($"flashing {F(rate)} Hz");
        if (SimulatedThresholdHz != null)
        {
            reactionDue = true;
            reaction.Change(ReactionMs, Timeout.Infinite);
        }
    }

    /// <summary>
    /// The simulated subject while the device flashes steadily: once per rate the app sets, after
    /// the reaction delay, it presses fusion (2) at or above the threshold and flicker (1) below.
    /// The adaptive task answers fusion with a lower rate and flicker with a higher one, so it
    /// closes in on the threshold. Self control instead takes the buttons as increase/decrease
    /// (its answer moves the rate the way of the button), and a subject told so presses
    /// increase (2) below the threshold and decrease (1) at or above it, so the rate settles
    /// around the threshold there too. Which of the two the app does is seen from its answer.
    /// </summary>
    private void React()
    {
        lock (gate)
        {
            if (!reactionDue || mode != Mode.Steady || SimulatedThresholdHz is not double threshold)
            {
                return;
            }
            reactionDue = false;
            bool atOrAbove = rate >= threshold;
            Press(atOrAbove != buttonsControlRate ? 2 : 1);
        }
    }

    /// <summary>
    /// A sweep step. The simulated subject presses when the rate crosses the threshold: flicker
    /// (1) once a downward sweep is below it, fusion (2) once an upward sweep is at or above it.
    /// </summary>
    private void Tick()
    {
        lock (gate)
        {
            if (mode is not (Mode.SweepDown or Mode.SweepUp))
            {
                return;
            }
            long now = Stopwatch.GetTimestamp();
            double seconds = Stopwatch.GetElapsedTime(lastTick, now).TotalSeconds;
            lastTick = now;
            bool down = mode == Mode.SweepDown;
            rate = Math.Clamp(rate + (down ? -1 : 1) * sweepHzPerSecond * seconds, LowestHz, HighestHz);

            if (SimulatedThresholdHz is double threshold && (down ? rate < threshold : rate >= threshold))
            {
                Press(down ? 1 : 2);
                return;
            }
            if (rate == (down ? LowestHz : HighestHz))
            {
                Send(TimeOut, []);
                Stop($"sweep reached {F(rate)} Hz unanswered: timeout");
                return;
            }
            sinceReportMs += seconds * 1000;
            if (sinceReportMs >= ReportMs)
            {
                sinceReportMs = 0;
                Report();
            }
        }
    }

    /// <summary>Reports the press with the current rate; a press ends a sweep, while steady
    /// flashing goes on (the app answers with a new rate).</summary>
    private void Press(int button)
    {
        if (mode == Mode.Idle)
        {
            Say($"button {button} pressed while idle: nothing sent");
            return;
        }
        int count = Count();
        Send(ButtonPress, [(byte)button, (byte)(count >> 8), (byte)count]);
        Say($"button {button} at {F(rate)} Hz");
        if (mode == Mode.Steady)
        {
            lastButton = button;
            lastPressRate = rate;
        }
        else
        {
            Stop("sweep ended by button");
        }
    }

    private void Stop(string why)
    {
        mode = Mode.Idle;
        reactionDue = false;
        lastPressRate = null;
        tick.Change(Timeout.Infinite, Timeout.Infinite);
        if (why != null)
        {
            Say(why);
        }
    }

    private void Report()
    {
        int count = Count();
        Send(TargetUpdate, [(byte)(count >> 8), (byte)count]);
    }

    private int Count() => Math.Clamp((int)Math.Round(rate / HzPerCount), 0, 0xFFFF);

    private void Send(byte id, byte[] data) => link?.Deliver(Frames.Message(++sequence, id, data));

    private static double Hz(byte[] data, int at) => ((data[at] << 8) | data[at + 1]) / 10.0;

    private static string F(double hz) => hz.ToString("0.0##", CultureInfo.InvariantCulture);

    private void Say(string text) => Log?.Invoke(text);
}
