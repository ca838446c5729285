// Stands in for the Android platform: Android.Speech.Tts (the phone's text-to-speech engine, which
// reports what it would say and offers a few English voices).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using StandInPhone;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Error = -1,
        Success = 0
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public enum LanguageAvailableResult
    {
        NotSupported = -2,
        Available = 0,
        CountryAvailable = 1
    }

    public sealed class Voice : Java.Lang.Object
    {
        internal Voice(string name, bool isNetworkConnectionRequired)
        {
            Name = name;
            IsNetworkConnectionRequired = isNetworkConnectionRequired;
        }

        public string Name { get; }

        public bool IsNetworkConnectionRequired { get; }
    }

    /// <summary>
    /// The engine binds in the background: until OnInit(Success) has been delivered (on the main
    /// thread), Voices is empty and Speak fails. What it would say is reported as "speech".
    /// </summary>
    public class TextToSpeech : Java.Lang.Object
    {
        private static readonly Voice[] EngineVoices =
        {
            new Voice("en-us-x-sfg-local", false),
            new Voice("en-us-x-iom-local", false),
            new Voice("en-gb-x-gba-local", false),
            new Voice("en-au-x-aub-network", true)
        };

        private volatile bool ready;
        private bool shutDown;
        private Voice voice = EngineVoices[0];
        private float rate = 1;
        private float pitch = 1;

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Task.Delay(100).ContinueWith(_ => PhoneLooper.Post(() =>
            {
                ready = !shutDown;
                if (ready)
                {
                    listener?.OnInit(OperationResult.Success);
                }
            }));
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        public ICollection<Voice> Voices => ready ? new List<Voice>(EngineVoices) : new List<Voice>();

        public OperationResult SetSpeechRate(float speechRate)
        {
            rate = speechRate;
            return OperationResult.Success;
        }

        public OperationResult SetPitch(float pitch)
        {
            this.pitch = pitch;
            return OperationResult.Success;
        }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc)
        {
            // This stub only tests the locale for an "en" prefix and keeps the current voice.
            // Android switches the engine to the requested language when that language is
            // available.
            return loc.ToString().StartsWith("en", StringComparison.Ordinal)
                ? LanguageAvailableResult.CountryAvailable
                : LanguageAvailableResult.NotSupported;
        }

        public OperationResult SetVoice(Voice voice)
        {
            this.voice = voice;
            return OperationResult.Success;
        }

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            if (!ready || text == null)
            {
                return OperationResult.Error;
            }

            // The queue mode is ignored here, and the text is reported at once. On Android, Flush
            // drops utterances still pending, while Add queues the text behind them.
            PhoneState.Report("speech", string.Format(CultureInfo.InvariantCulture,
                "{0} ({1}, rate {2}, pitch {3})", text, voice.Name, rate, pitch));
            return OperationResult.Success;
        }

        [Obsolete("deprecated in API 21")]
        public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            return Speak(text, queueMode, null, null);
        }

        public OperationResult PlaySilentUtterance(long durationInMs, QueueMode queueMode, string utteranceId)
        {
            return ready ? OperationResult.Success : OperationResult.Error;
        }

        [Obsolete("deprecated in API 21")]
        public OperationResult PlaySilence(long durationInMs, QueueMode queueMode, IDictionary<string, string> @params)
        {
            return PlaySilentUtterance(durationInMs, queueMode, null);
        }

        protected override void Dispose(bool disposing)
        {
            shutDown = true;
            ready = false;
            base.Dispose(disposing);
        }
    }
}
