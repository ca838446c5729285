/*
 * Shows short messages to the user on Android as a toast or, on request, a snackbar, always from
 * the main thread. Only the latest message stays on screen, because the previous toast or snackbar
 * is cancelled before a new one is shown.
 */
using System;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Java.Lang;
using LorsaLio.Controls;
using LorsaLio.NotificationService;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LorsaLio.Droid.NotificationService
{
    public class NotificationServiceAndroid : Java.Lang.Object, INotificationService
    {
        private Snackbar lastSnackBar;
        private Toast lastToast;

        [System.Obsolete]
        public void NotifyUser(string message, bool longMessage = false, bool useSnackbarOnAndroid = false)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (useSnackbarOnAndroid)
                    {
                        lastSnackBar?.Dismiss();
                        var contentView = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.FindViewById(global::Android.Resource.Id.Content);
                        // Snackbar durations are in milliseconds: 3500 for long messages and 2000
                        // otherwise.
                        int showFor = longMessage ? 3500 : 2000;
                        this.lastSnackBar = Snackbar.Make(contentView, message, showFor);
                        var snackBarView = this.lastSnackBar.View;
                        // The text gets up to five lines, a size taken from the shared
                        // "Fraction30" font value, and centred alignment, so longer messages are
                        // not cut to the default line count.
                        var textView = snackBarView.FindViewById<TextView>(Resource.Id.snackbar_text);
                        textView.SetMaxLines(5);
                        var textSize = RelativeControlHelper.GetValueForCustomFontSize("Fraction30");
                        textView.SetTextSize(global::Android.Util.ComplexUnitType.Dip, (float)textSize);
                        textView.Gravity = global::Android.Views.GravityFlags.CenterHorizontal;
                        textView.TextAlignment = global::Android.Views.TextAlignment.Center;
                        lastSnackBar.Show();
                    }
                    else
                    {
                        // Toasts use the platform's Long or Short length rather than the
                        // snackbar's millisecond values.
                        ToastLength duration = longMessage ? ToastLength.Long : ToastLength.Short;
                        lastToast?.Cancel();
                        this.lastToast = Toast.MakeText(global::Android.App.Application.Context, message, duration);
                        lastToast.Show();
                    }
                });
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
