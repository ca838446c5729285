/*
 * Shows the app's PDF manual from the app-specific external files folder, copying it there from
 * the app's assets when it is not yet present, then handing it to OpenPdfAndroid. Before anything
 * is shown the user is asked for storage permission, and a refusal ends the call silently. After
 * each display, manuals named in ApplicationSpecific.OldManualNames are deleted from that folder.
 * DeleteManual removes one named manual, or the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using LorsaLio.AppStructure;
using LorsaLio.FileOperations;
using Xamarin.Android.Net;
using Application = Android.App.Application;

namespace LorsaLio.Droid.FileOperations
{
    public class ShowManualAndroid : Java.Lang.Object, IShowManual
    {
        /// <summary>
        /// Read once, when the instance is created, so every method works in the same folder.
        /// </summary>
        private readonly string manualPath = Application.Context.GetExternalFilesDir(null).Path;

        #region Public
        public void ShowManual()
        {
            if (!string.IsNullOrEmpty(ApplicationSpecific.CurrentManualName))
            {
                this.ShowManual(ApplicationSpecific.CurrentManualName);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and its exceptions are not returned to
        /// them.
        /// </summary>
        public async void ShowManual(string manualFileName)
        {
            string appName = "this App";
            if (!string.IsNullOrEmpty(ApplicationSpecific.AppName))
            {
                appName = ApplicationSpecific.AppName;
            }
            if (!await NavigationPageHelper.Instance.RequestPermission(new Microsoft.Maui.ApplicationModel.Permissions.StorageWrite(), "Storage Permission Required", "Manual is stored in external storage.", "Storage Permission Required to Show Manual", $"Go to Settings for {appName} and enable Storage permission"))
            {
                return;
            }

            // For display, we need the manual to be in public and accessible space.
            // If we don't currently have the manual in that location, copy it from the assets directory.
            if (!new Java.IO.File(this.manualPath, manualFileName).Exists())
            {
                this.CopyManualFromAssetsToExternalStorage(manualFileName);
            }

            OpenPdfAndroid open = new OpenPdfAndroid();
            open.OpenPdf(System.IO.Path.Combine(manualPath, manualFileName), false);

            // Cleanup runs after the viewer has been launched and passes no custom list, so only
            // the names in OldManualNames are removed.
            this.DeleteOldManualIfPresent();
        }


        /// <summary>
        /// An empty or whitespace name falls back to CurrentManualName; when that is also blank,
        /// nothing is deleted.
        /// </summary>
        public void DeleteManual(string manualFileName = "")
        {
            if (string.IsNullOrWhiteSpace(manualFileName))
            {
                manualFileName = ApplicationSpecific.CurrentManualName;
            }

            if (string.IsNullOrWhiteSpace(manualFileName))
            {
                return;
            }

            this.DeleteManualsInList(new List<string> { manualFileName });
        }
        #endregion

        #region Private
        protected void DeleteOldManualIfPresent(List<string> customOldManualNames = null)
        {
            // Either list may be null; DeleteManualsInList skips null and empty lists.
            this.DeleteManualsInList(ApplicationSpecific.OldManualNames);
            this.DeleteManualsInList(customOldManualNames);
        }

        private void DeleteManualsInList(List<string> manualList)
        {
            if (manualList == null || !manualList.Any())
            {
                return;
            }

            foreach (string oldManualName in manualList)
            {
                var oldManual = new Java.IO.File(this.manualPath, oldManualName);
                if (oldManual.Exists())
                {
                    oldManual.Delete();
                }
            }
        }

        private void CopyManualFromAssetsToExternalStorage(string manualName)
        {
            var file = new Java.IO.File(this.manualPath, manualName);
            var dir = new Java.IO.File(this.manualPath);
            if (!dir.Exists())
            {
                // Mkdir creates only the last folder level, so its parent must already exist.
                dir.Mkdir();
            }

            // The asset is opened by the manual's file name at the root of the assets folder and
            // copied in 8192-byte chunks.
            using (Stream assetStream = Application.Context.Assets.Open(manualName))
            using (Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(file))
            {
                byte[] buffer = new byte[8192];
                int bytesReceived = 0;


                while ((bytesReceived = assetStream.Read(buffer, 0, 8192)) != 0)
                {
                    outputStream.Write(buffer, 0, bytesReceived);
                }

                outputStream.Flush();
                outputStream.Close();
                assetStream.Close();
            }
        }
        #endregion
    }
}
