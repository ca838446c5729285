// Stands in for Plugin.Maui.Audio (not served here): plays nothing, and reports what it would play
// through the stand-in phone ("sound").
using System;
using System.Globalization;
using System.IO;
using StandInPhone;

namespace Plugin.Maui.Audio
{
    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public interface IAudioPlayer
    {
        double Volume { get; set; }

        void Play();

        void Stop();
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        /// <summary>Reads the whole sound, as a player loads it.</summary>
        public IAudioPlayer CreatePlayer(Stream audioStream)
        {
            ArgumentNullException.ThrowIfNull(audioStream);
            string name = audioStream is FileStream file ? Path.GetFileName(file.Name) : "sound";
            var data = new MemoryStream();
            audioStream.CopyTo(data);
            return new AudioPlayer(name, data.Length);
        }

        private sealed class AudioPlayer : IAudioPlayer
        {
            private readonly string name;
            private readonly long length;
            private double volume = 1;

            public AudioPlayer(string name, long length)
            {
                this.name = name;
                this.length = length;
            }

            /// <summary>0 to 1; other values are clamped.</summary>
            public double Volume
            {
                get => volume;
                set => volume = Math.Clamp(value, 0, 1);
            }

            public void Play()
            {
                PhoneState.Report("sound", string.Format(CultureInfo.InvariantCulture,
                    "{0} ({1} bytes) at volume {2:0.###}", name, length, volume));
            }

            public void Stop()
            {
            }
        }
    }
}
