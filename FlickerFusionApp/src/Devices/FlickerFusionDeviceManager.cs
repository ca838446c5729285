/*
 * Manages discovery and selection of flicker-fusion Bluetooth devices on top of the library's
 * device manager. Scanned devices pass a name-substring filter and are wrapped as
 * FlickerFusionViewModel. SetToStoredDevice restores the last saved device from the repository.
 * SelectAndConnect subscribes to DeviceSelected and pushes the selection page; the handler then
 * connects the chosen device and pops that page. DeviceConnectCommandPassthrough debounces taps
 * and confirms disconnects before toggling the selected device's connection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using LorsaLio;
using LorsaLio.AppStructure;
using ElroRia;

namespace FlickerFusionApp.Devices
{
    public class FlickerFusionDeviceManager : SpecificDeviceManagerBaseViewModel
    {
        #region Constructors

        public FlickerFusionDeviceManager()
            : base(true)
        {
            DeviceConnectCommandPassthrough = new Command(async (exec) =>
            {
                // A press flagged as a repeat under this class's key, with the 1000 threshold, is
                // dropped so a double tap cannot toggle the connection twice.
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(FlickerFusionDeviceManager), 1000)) { return; }

                if (CurrentSelectedDevice == null)
                {
                    var currentPage = Microsoft.Maui.Controls.Application.Current.MainPage;
                    await currentPage.DisplayAlert("No Device Selected", "To select your device, go to \"Select Device\" in the menu accessible from the upper right corner.", "OK");
                    return;
                }

                // Only a disconnect asks for confirmation; a connect goes straight to the toggle
                // below.
                if (CurrentSelectedDevice.IsConnected)
                {
                    var currentPage = Microsoft.Maui.Controls.Application.Current.MainPage;
                    var userWishesToDisconnect = await currentPage.DisplayAlert("Confirm Disconnect", "Are you sure you wish to disconnect?", "Yes", "No");
                    if (userWishesToDisconnect == false)
                    {
                        return;
                    }
                }

                ((FlickerFusionViewModel)CurrentSelectedDevice).ConnectCommandPassthrough();
            });
            
        }

        #endregion

        #region Public Properties

        public ICommand DeviceConnectCommandPassthrough { get; }

        #endregion

        #region Non Public Properties

        /// <summary>
        /// A scanned device is kept when its name contains any of these strings; the getter builds
        /// a new list on each access.
        /// </summary>
        protected override List<string> DeviceNameContains => new List<string>
        {
            "12022", // Final prototype
            "12021"  // Early prototypes (no earbuds equipped).
        };

        #endregion

        #region Public Methods

        public void SetToStoredDevice()
        {
            // The result is null when nothing has been stored yet, and then no device is selected.
            StoredDevice mostRecentStoredDevice = StoredDeviceRepository.Instance.RetrieveMostRecentDevice();
            if (mostRecentStoredDevice != null)
            {
                // Rebuilds the device from its stored address and serial with both flags false,
                // and passes the row Id so later updates hit the same record.
                var deviceViewModel = new FlickerFusionViewModel(
                    new MobileBluetoothDevice(mostRecentStoredDevice.DeviceAddress, mostRecentStoredDevice.DeviceSerialNumber, false, false), mostRecentStoredDevice.Id);

                SelectDeviceAndAddIfNecessary(deviceViewModel);
            }
        }

        public async void SelectAndConnect()
        {
            try
            {
                // An already connected device ends the flow with a short toast instead of opening
                // the selection page.
                if (CurrentSelectedDevice != null && CurrentSelectedDevice.IsConnected)
                {
                    ApplicationHelpers.NotifyUser("Already Connected", false);
                    return;
                }

                // Removing before adding keeps exactly one subscription, however many times this
                // method runs.
                DeviceSelected -= FlickerFusionDeviceManagerDeviceSelected;
                DeviceSelected += FlickerFusionDeviceManagerDeviceSelected;
                var devicePageProperties = this.CreatePageProperties();
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(devicePageProperties.CreatePage(this));
            }
            catch (Exception e)
            {
                // The method is async void, so a rethrown exception cannot reach a caller; it
                // surfaces on the synchronization context.
                if (!ApplicationHelpersLocal.HandleException(e))
                {
                    throw;
                }
            }
        }

        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// Factory the base manager calls for each discovered device, so every listed device gets
        /// this protocol's view model.
        /// </summary>
        protected override DeviceBaseViewModel CreateDeviceViewModel(MobileBluetoothDevice md)
        {
            return new FlickerFusionViewModel(md);
        }

        private async void FlickerFusionDeviceManagerDeviceSelected(object sender, DeviceSelectedEventArgs e)
        {
            // NewlySelectedDevice is base-class state set before the event fires; a device that is
            // already connected is not reconnected. The selection page is popped in both cases.
            if (NewlySelectedDevice.IsConnected == false)
            {
                DeviceManager.Instance.MostRecentDevice = NewlySelectedDevice;
                NewlySelectedDevice.ConnectDevice();
            }
            
            await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopAsync();
        }

        #endregion
    }
}
