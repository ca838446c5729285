/*
 * Plays the app's sound effects on Android. Each supported file name maps to a SoundPlayerAndroid
 * that is created on first use and then reused, and input clicks use the system click sound.
 * Playback can be sent to the main thread or run on the calling thread. Errors go through
 * ApplicationHelpers.HandleException, which either absorbs or rethrows them.
 */
using Java.Lang;
using LorsaLio.SoundPlayer;
using Android.Views;
using Android.App;
using Microsoft.Maui.Controls;
using Plugin.CurrentActivity;

namespace LorsaLio.Droid.SoundPlayer
{
    public class PlaySoundsAndroid : Java.Lang.Object, IPlaySounds
    {
        /// <summary>
        /// One cached player per supported sound, so each file is loaded once and later plays reuse
        /// it.
        /// </summary>
        private SoundPlayerAndroid startTestPlayer;
        private SoundPlayerAndroid endTestPlayer;
        private SoundPlayerAndroid enterThresholdPlayer;
        private SoundPlayerAndroid exitThresholdPlayer;

        [System.Obsolete]
        public void PlaySound(string soundFileName, int volume, int duration, bool androidOnMainThread = true)
        {
            try
            {
                SoundPlayerAndroid curPlayer = null;
                // Only these four exact file names are recognised; any other name leaves curPlayer
                // null.
                switch (soundFileName)
                {
                    case "testStart.mp3":
                        if (startTestPlayer == null)
                        {
                            startTestPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = startTestPlayer;
                        break;
                    case "testEnd.wav":
                        if (endTestPlayer == null)
                        {
                            endTestPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = endTestPlayer;
                        break;
                    case "Tone2000Hz.wav":
                        if (enterThresholdPlayer == null)
                        {
                            enterThresholdPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = enterThresholdPlayer;
                        break;
                    case "Tone1000Hz.wav":
                        if (exitThresholdPlayer == null)
                        {
                            exitThresholdPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = exitThresholdPlayer;
                        break;
                }

                // On the main-thread path the sound plays later, so exceptions from PlaySound
                // occur inside the queued lambda and are not handled by this catch.
                if (androidOnMainThread)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            curPlayer.PlaySound(volume, duration);
                        });
                }
                else
                {
                    curPlayer.PlaySound(volume, duration);
                }
            }
            catch (System.Exception e)
            {
                if (ApplicationHelpers.HandleException(e, true))
                {
                    return;
                }

                throw;
            }
        }
        
        public void PlayInputClick()
        {
            // Use stock button click sound.
            var contentView = CrossCurrentActivity.Current.Activity.FindViewById(global::Android.Resource.Id.Content);
            contentView.PlaySoundEffect(SoundEffects.Click);
        }
    }
}
