/*
 * Static helpers shared across the app reach platform services and report errors. Notices, sounds
 * and speech each fetch their platform implementation from the MAUI DependencyService on first use
 * and cache it in a static field, so later calls reuse that instance. Failures in those calls go
 * to HandleException, which shows a contact-support page on the main thread. A press debouncer
 * keeps the last accepted button id and time in static state. ExtendedObservableCollection adds
 * many items with a single change notice.
 */
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.NotificationService;
using LorsaLio.SoundPlayer;
using System;
using System.Collections.Generic;
using Application = Microsoft.Maui.Controls.Application;
using ITextToSpeech = LorsaLio.SoundPlayer.ITextToSpeech;
using Device = Microsoft.Maui.Controls.Device;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;
using Microsoft.Maui.Controls;

namespace LorsaLio
{
    public class ApplicationHelpers
    {
        public static string ErrorMessagePrefix { get; set; }

        private static ITextToSpeech speechService;
        private static IPlaySounds soundService;

        /// <summary>
        /// Returns true on both paths after queuing its response. A Java NoSuchMethodError is
        /// matched by its type name string, so this shared code needs no Android type reference.
        /// That error gets a short notice instead of the support page.
        /// </summary>
        public static bool HandleException(Exception ex, bool shouldCrashApp = true, string applicationMessage = "")
        {
            if (ex.GetType().ToString() == "Java.Lang.NoSuchMethodError")
            {
                NotifyUser("This operation is not supported for this device.");
                return true;
            }

            var vm = new ContactSupportViewModelException(ex.ToString(), shouldCrashApp, applicationMessage);

            // Navigation has to run on the main thread, and posting it here lets callers on any
            // thread report an error. The method returns before the page appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationPageHelper.Instance.MyNavigationPage.PushAsync(ViewFactory.CreatePage(vm));
            });

            return true;
        }

        private static INotificationService notificationService;

        public static void NotifyUser(string notification, bool longMessage = false, bool useSnackbarOnAndroid = false)
        {
            try
            {
                // The service is looked up once and cached. If the lookup yields null, the next
                // line throws into the catch below, and the lookup is tried again on the next
                // call.
                if (notificationService == null)
                {
                    notificationService = Microsoft.Maui.Controls.DependencyService.Get<INotificationService>();
                }

                notificationService.NotifyUser(notification, longMessage, useSnackbarOnAndroid);
            }
            catch (Exception ex)
            {
                // A notice the device cannot show is dropped: HandleException would answer it
                // with another notice.
                if (ex.GetType().ToString() == "Java.Lang.NoSuchMethodError")
                {
                    return;
                }

                if (!HandleException(ex))
                {
                    throw;
                }
            }
        }

        private static DateTime lastButtonPressTime;
        private static string lastButtonPressId;

        /// <summary>
        /// Returns true when the call repeats the last accepted press of the same button id within
        /// delayms, so a caller can ignore double taps.
        /// </summary>
        public static bool CheckForMultiplePresses(string buttonId = "default", int delayms = 1000)
        {
            // The time is refreshed only on an accepted press, so the window runs from the first
            // press. With delay 1000, presses of one id at 0, 400 and 900 ms give false, true,
            // true, and a press at 1100 ms gives false again. A different id is always accepted
            // and becomes the new last id.
            bool isRepeatedPress = buttonId == lastButtonPressId && DateTime.Now - lastButtonPressTime < TimeSpan.FromMilliseconds(delayms);
            if (!isRepeatedPress)
            {
                lastButtonPressTime = DateTime.Now;
                lastButtonPressId = buttonId;
            }

            return isRepeatedPress;
        }

        public static void PlaySound(SoundType soundType, bool androidOnMainThread = true, int volume = 100, int? duration = null)
        {
            try {
            if (soundService == null)
            {
                soundService = Microsoft.Maui.Controls.DependencyService.Get<IPlaySounds>();
            }

            // Durations default per sound: 1000 ms for start and end beeps, and 200 ms for the
            // short beep and both threshold tones. InputClick and Initialize get none, and their
            // cases below do not read it.
            if (duration == null)
            {
                switch (soundType)
                {
                    case SoundType.StartBeep:
                    case SoundType.EndBeep:
                        duration = 1000;
                        break;
                    case SoundType.ShortBeep:
                    case SoundType.EnterThreshold:
                    case SoundType.ExitThreshold:
                        duration = 200;
                        break;
                }

            }

            // Every case that reads duration.Value is one given a default above. A sound type with
            // no case here plays nothing.
            switch (soundType)
            {
                    case SoundType.StartBeep:
                soundService.PlaySound("testStart.mp3", volume, duration.Value);
                        break;
                    case SoundType.EndBeep:
                soundService.PlaySound("testEnd.wav", volume, duration.Value);
                        break;
                    case SoundType.ShortBeep:
                soundService.PlaySound("testStart.mp3", volume, duration.Value);
                        break;
                    case SoundType.EnterThreshold:
                soundService.PlaySound("Tone2000Hz.wav", volume, duration.Value);
                    break;
                    case SoundType.ExitThreshold:
                soundService.PlaySound("Tone1000Hz.wav", volume, duration.Value);
                    break;
                case SoundType.InputClick:
                    soundService.PlayInputClick();
                    break;
                    case SoundType.Initialize:
                // Silent 'StartBeep'.
                soundService.PlaySound("testStart.mp3", 0, 100);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (!HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike SpeakText, this method has no catch, so a failed lookup or a service error
        /// reaches the caller.
        /// </summary>
        public static List<string> GatherVoices()
        {
            if (speechService == null)
            {
                speechService = Microsoft.Maui.Controls.DependencyService.Get<ITextToSpeech>();
            }

            return speechService.GatherVoices();
        }

        public static void SpeakText(string textToSpeak, float speechRate, float pitchValue, string selectedVoice)
        {
            try
            {
                if (speechService == null)
                {
                    speechService = Microsoft.Maui.Controls.DependencyService.Get<ITextToSpeech>();
                }

                speechService.Speak(textToSpeak, speechRate, pitchValue, selectedVoice);
            }
            catch (Exception ex)
            {
                if (!HandleException(ex))
                {
                    throw;
                }
            }
        }

        public void Check()
        {
        }
    }

    /// <summary>
    /// An ObservableCollection that can take a whole range of items and notify bound views only
    /// once.
    /// </summary>
    public class ExtendedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            // Items are added to the inner list directly, so no per-item events fire.
            foreach (var item in range)
            {
                Items.Add(item);
            }

            // After the loop, one Count change, one indexer change and one Reset are raised, so
            // bound views redraw once. An empty range still raises all three.
            base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
