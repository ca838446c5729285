/*
 * Opens a PDF file in another app. The file is shared through the app's FileProvider as a content
 * URI, sent in a view intent with read permission, optionally passed through a chooser, and
 * started from the main activity. If no viewer is installed, a toast says so; other errors go to
 * ApplicationHelpers.HandleException.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Widget;
using AndroidX.Core.Content;
using LorsaLio.FileOperations;
using Microsoft.Maui.Controls;
using Java.IO;

namespace LorsaLio.Droid.FileOperations
{
    public class OpenPdfAndroid : IOpenPdf
    {
        #region Public
        public void OpenPdf(string fullPath, bool showChooser = false)
        {
            try
            {
                var context = Android.App.Application.Context;
                // The authority is the package name, a dot and FileProviderSuffix; it must match a
                // provider declared for the app, or GetUriForFile throws.
                global::Android.Net.Uri pdfUri = FileProvider.GetUriForFile(
                    context,
                    context.ApplicationContext.PackageName + "." + ApplicationSpecific.FileProviderSuffix,
                    new Java.IO.File(fullPath));

                Intent intent = new Intent(Intent.ActionView);
                intent.SetFlags(ActivityFlags.NoHistory | ActivityFlags.NewTask);
                intent.SetDataAndType(pdfUri, "application/pdf");
                // Lets the receiving app read the content URI, which it could not open otherwise.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                Intent chosenIntent;
                if (showChooser)
                {
                    chosenIntent = Intent.CreateChooser(intent, "Open File");
                    // The chooser is a new intent, so it needs its own NewTask flag.
                    chosenIntent.SetFlags(ActivityFlags.NewTask);
                }
                else
                {
                    chosenIntent = intent;
                }

                try
                {
                    ApplicationSpecific.MainActivity.StartActivity(chosenIntent);
                }
                catch (ActivityNotFoundException)
                {
                    global::Android.Widget.Toast.MakeText(Android.App.Application.Context, "No PDF viewer available", Android.Widget.ToastLength.Long).Show();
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

        #endregion
    }
}
