/*
 * Wraps one player from the Plugin.Maui.Audio library for a single sound file loaded from the
 * Resources folder of the app package. PlaySound sets a logarithmic volume, starts playback and
 * stops it after a given number of milliseconds using a one-shot dispatcher timer. The same player
 * is reused for every play.
 */
using System;
using System.IO;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;

namespace LorsaLio.Droid.SoundPlayer
{
    public class SoundPlayerAndroid
    {
        private IAudioPlayer? audioPlayer;
        private IDispatcherTimer? stopTimer;

        public SoundPlayerAndroid(string soundFileName)
        {
            try
            {
                // The file is loaded during construction, so PlaySound can use audioPlayer
                // directly afterwards.
                AccessFile(soundFileName);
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

        public async void AccessFile(string soundFileName)
        {
            // Blocks on the result to open "Resources/<name>" from the app package, so the player
            // exists when this method returns.
            var stream = FileSystem.OpenAppPackageFileAsync(Path.Combine("Resources", soundFileName)).Result;
            this.audioPlayer = AudioManager.Current.CreatePlayer(stream);
        }

        public void PlaySound(int volume, int duration)
        {
            try
            {
                // Map the volume setting onto a logarithmic range from 0 to 1.
                var adjustedVolume = (float)Math.Exp((100 - volume) * -0.084);
                // Volume 100 gives e^0 = 1.0, volume 50 gives e^-4.2 ≈ 0.015, and volume 0 gives
                // e^-8.4 ≈ 0.0002, so each step of 1 changes loudness by about 8 percent.
                this.audioPlayer.Volume = adjustedVolume;
                this.audioPlayer.Play();

                // A one-shot timer stops playback after the duration. The tick handler stops the
                // timer itself, so it fires only once; a new play stops the previous play's timer.
                this.stopTimer?.Stop();
                var timer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
                this.stopTimer = timer;
                // duration is read as milliseconds.
                timer.Interval = TimeSpan.FromMilliseconds(duration);
                timer.Tick += (s, e) =>
                {
                    this.audioPlayer.Stop();
                    timer.Stop();
                };
                timer.Start();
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
    }
}
