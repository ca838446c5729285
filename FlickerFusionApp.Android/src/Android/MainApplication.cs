/*
 * Registers the Android implementations of shared service interfaces with the MAUI
 * DependencyService, then builds the MAUI app. Shared code can fetch these implementations through
 * DependencyService by interface. Registration happens inside CreateMauiApp, before
 * MauiProgram.CreateMauiApp runs, so the implementations are already in place once the app starts
 * building.
 */
using System;
using Android.App;
using Android.Runtime;
using LorsaLio;
using LorsaLio.Controls;
using LorsaLio.ContactSupport;
using LorsaLio.Data;
using LorsaLio.FileOperations;
using LorsaLio.NotificationService;
using LorsaLio.SoundPlayer;
using ElroRia;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls;
using ITextToSpeech = LorsaLio.SoundPlayer.ITextToSpeech;

namespace FlickerFusionApp.Android
{
    [Application]
    public class MainApplication : MauiApplication
    {
        /// <summary>
        /// The Android runtime uses this constructor when it creates the application object from a
        /// native handle. It only passes the handle and its ownership on to MauiApplication.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {

        }

        /// <summary>
        /// Maps each interface to its Android class. The same interface is registered twice here,
        /// and the later entry wins for that key.
        /// </summary>
        protected override MauiApp CreateMauiApp()
        {
            DependencyService.Register<ISQLite, LorsaLio.Droid.Data.SQLiteAndroid>();
            DependencyService.Register<IDevComMobileManager, DevComManagerDroid>();
            DependencyService.Register<IPlaySounds, LorsaLio.Droid.SoundPlayer.PlaySoundsAndroid>();
            DependencyService.Register<IApplicationInformation, LorsaLio.Droid.ContactSupport.ApplicationInformationAndroid>();
            DependencyService.Register<IVerifyInternetConnection, LorsaLio.Droid.ContactSupport.VerifyInternetConnectionAndroid>();
            DependencyService.Register<IVerifyInternetConnection, LorsaLio.Droid.ContactSupport.VerifyInternetConnectionAndroid>();
            DependencyService.Register<IScreenSize, LorsaLio.Droid.Controls.ScreenSizeAndroid>();
            DependencyService.Register<IFileOperations, LorsaLio.Droid.FileOperations.FileOperationsAndroid>();
            DependencyService.Register<IOpenPdf, LorsaLio.Droid.FileOperations.OpenPdfAndroid>();
            DependencyService.Register<IShowManual, LorsaLio.Droid.FileOperations.ShowManualAndroid>();
            DependencyService.Register<INotificationService, LorsaLio.Droid.NotificationService.NotificationServiceAndroid>();
            DependencyService.Register<ITextToSpeech, LorsaLio.Droid.SoundPlayer.TextToSpeechAndroid>();
            // The returned MauiApp is the one the Android host runs, with the registrations above
            // already done.
            return MauiProgram.CreateMauiApp();
        }
    }
}
