/*
 * Wraps the shared exception handler, adding a contact-support message from the device manager and
 * returning that handler's result.
 */
using System;
using FlickerFusionApp.Devices;
using LorsaLio;
using Microsoft.Maui.Storage;

namespace FlickerFusionApp
{
    public class ApplicationHelpersLocal
    {
        public static bool HandleException(Exception ex, bool shouldCrashApp = true)
        {
            var appMessage = DeviceManager.Instance.CreateContactSupportApplicationMessage();
            return ApplicationHelpers.HandleException(ex, shouldCrashApp, appMessage);
        }
    }
}
