/*
 * Speaks text through Android's TextToSpeech engine and lists offline English voices. Both entry
 * points create the engine when it is first needed, and again whenever the application context
 * differs from the cached one; each new engine starts at rate 3 with the device's default locale.
 * Speak applies voice, pitch and rate only when they differ from the last values used, then queues
 * the text sentence by sentence with one-second silences between sentences. The engine reports
 * that it is ready through OnInit, which speaks the last stored text again in one piece.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Speech.Tts;
using Android.App;
using LorsaLio.SoundPlayer;
using Java.Util;
using Android.Content;
using ITextToSpeech = LorsaLio.SoundPlayer.ITextToSpeech;
using TextToSpeech = Android.Speech.Tts.TextToSpeech;

namespace LorsaLio.Droid.SoundPlayer
{
    public class TextToSpeechAndroid : Java.Lang.Object, ITextToSpeech, TextToSpeech.IOnInitListener
    {
        /// <summary>
        /// The context the current engine was built with; it is null until the first call, which
        /// forces the first engine to be created.
        /// </summary>
        private Context context;
        private TextToSpeech speaker;
        private string toSpeak;
        /// <summary>
        /// The last applied voice name, pitch and rate are compared with each call's arguments, so
        /// unchanged settings are not sent to the engine again; pitch and rate start at 0.
        /// </summary>
        private string voiceComparison;
        private float pitchComparison;
        private float speechRateComparison;

        public List<string> GatherVoices()
        {
            if (this.context != global::Android.App.Application.Context)
            {
                this.context = global::Android.App.Application.Context;
                this.speaker?.Dispose();
                this.speaker = new TextToSpeech(global::Android.App.Application.Context, this);
                this.speaker.SetSpeechRate(3);
                this.speaker.SetLanguage(Java.Util.Locale.Default);
            }

            List<string> returnableList = new List<string>();
            try
            {
                foreach (Voice thisVoice in this.speaker.Voices)
                {
                    // Keeps only voices that work without a network connection and whose name
                    // contains "en-", the English locale tag.
                    if (thisVoice.Name.Contains("en-") && thisVoice.IsNetworkConnectionRequired == false)
                    {
                        returnableList.Add(thisVoice.Name);
                    }
                }
            }
            catch (Exception e)
            {
                // The voice list may be unavailable while the engine is still starting; the error
                // is logged and an empty or partial list is returned.
                System.Console.WriteLine(e);
            }

            return returnableList;
        }
        
        public void Speak(string text, float speechRate, float pitchValue, string selectedVoice)
        {
            if (this.context != global::Android.App.Application.Context)
            {
                this.context = global::Android.App.Application.Context;
                this.speaker?.Dispose();
                this.speaker = new TextToSpeech(global::Android.App.Application.Context, this);
                this.speaker.SetSpeechRate(3);
                this.speaker.SetLanguage(Java.Util.Locale.Default);
            }

            try
            {
                // If no voice matches selectedVoice, the current voice is kept but the name is
                // still cached, so the same name is not searched again. It is cached only once
                // the voice list could be read, so a call made while the engine starts tries again.
                if (this.voiceComparison != selectedVoice)
                {
                    foreach (Voice thisVoice in this.speaker.Voices)
                    {
                        if (thisVoice.Name == selectedVoice)
                        {
                            this.speaker.SetVoice(thisVoice);
                        }
                    }
                    this.voiceComparison = selectedVoice;
                }

                if (this.pitchComparison != pitchValue)
                {
                    this.pitchComparison = pitchValue;
                    this.speaker.SetPitch(pitchValue);
                }

                if (this.speechRateComparison != speechRate)
                {
                    this.speechRateComparison = speechRate;
                    this.speaker.SetSpeechRate(speechRate);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }


            this.toSpeak = text;
            var lineBreakStrings = new[] { ". " };
            // Splits on a period followed by a space, so "Stand still. Breathe in." becomes "Stand
            // still" and "Breathe in.", and the period at each split point is dropped.
            var sentenceArray = this.toSpeak.Split(lineBreakStrings, StringSplitOptions.None);
            if (sentenceArray.Length == 0)
            {
                return;
            }

            // First Speak call replaces everything in the queue, doesn't matter that it's overwriting nothing.
            this.VersionSpecificSpeak(sentenceArray[0], QueueMode.Flush);
            for (int whichSentence = 1; whichSentence < sentenceArray.Length; whichSentence++)
            {
                // One second of silence goes before each later sentence, so two sentences give
                // speak, silence, speak.
                this.VersionSpecificSilentUtterance(1000, QueueMode.Add);
                this.VersionSpecificSpeak(sentenceArray[whichSentence], QueueMode.Add);
            }
        }

        public void OnInit(OperationResult status)
        {
            if (status.Equals(OperationResult.Success))
            {
                // Speaks the text stored by the latest Speak call as one utterance that replaces
                // the queue; when only GatherVoices has run, no text has been stored.
                this.VersionSpecificSpeak(this.toSpeak, QueueMode.Flush);
            }
        }
        private void VersionSpecificSpeak(string textToRead, QueueMode mode)
        {
            // API level 21 added the overloads that take an utterance id, and every request here
            // uses the same id, "test"; older versions use the deprecated overloads.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                this.speaker.Speak(textToRead, mode, null, "test");
            }
            else
            {
                this.speaker.Speak(textToRead, mode, null);
            }
        }

        private void VersionSpecificSilentUtterance(long length, QueueMode mode)
        {
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                this.speaker.PlaySilentUtterance(length, mode, "test");
            }
            else
            {
                // Before API 21, silence is queued through the older PlaySilence call.
                this.speaker.PlaySilence(length, mode, null);
            }
        }
    }
}
