using LorsaLio;
using ElroRia;
using System;
using System.Collections.Generic;

namespace FlickerFusionApp.Devices
{
    /// <summary>
    /// Device Manager class app-level specific, intended to provide a central repository for 
    /// device registration on a per device basis.  It is meant to be persistent, meaning pages and
    /// its components will come and go, but the devices will be managed here.
    /// </summary>
    public class DeviceManager : DeviceManagerBase
    {
        //singleton stuff
        static DeviceManager instance;

        /// <summary>
        /// Public constructor
        /// </summary>
        public DeviceManager() : base(new DevComCallbacks(), false)
        {
            // If setup throws and HandleException absorbs it, the instance is still created, and
            // FlickerFusionManager may then fail because no manager list was set.
            try
            {
                //call method to set the applications anticipated device managers
                SetAnticipatedDeviceManagers();
            }
            catch (Exception exc)
            {
                if (!ApplicationHelpersLocal.HandleException(exc, true))
                {
                    // Rethrow only when HandleException returns false; a bare throw keeps the
                    // original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Getter for the singleton
        /// </summary>
        public static DeviceManager Instance { get => instance ?? (instance = new DeviceManager()); }

        /// <summary>
        /// Property representing the flicker fusion device manager
        /// </summary>
        public FlickerFusionDeviceManager FlickerFusionManager { get => (FlickerFusionDeviceManager)SpecificDeviceManagers[0];}

        /// <summary>
        /// Property representing the current flicker fusion device
        /// </summary>
        public FlickerFusionViewModel FlickerFusionDevice { get => (FlickerFusionViewModel)FlickerFusionManager.CurrentSelectedDevice; }

        /// <summary>
        /// Public method to return the device info string in a parseable format.
        /// </summary>
        /// <returns>string containing device info</returns>
        public string CreateContactSupportApplicationMessage()
        {
            // An empty string, not null, is returned when no device is selected or its serial is
            // blank.
            string deviceString = string.Empty;
            //check to see if a device manager is selected
            if (FlickerFusionManager.IsDeviceSelected)
            {
                //check to see if a serial string is there to write
                if (!string.IsNullOrWhiteSpace(FlickerFusionDevice?.SerialString))
                {
                    //handle the string from there
                    deviceString = "Device Serial: " + FlickerFusionDevice.SerialString;
                }
            }
            //return the string
            return deviceString;
        }

        /// <summary>
        /// Method to handle the setting of anticipated device managers
        /// </summary>
        private void SetAnticipatedDeviceManagers()
        {
            // FlickerFusionManager reads index 0 with a cast, so the flicker fusion manager must
            // stay first in this list.
            SpecificDeviceManagers = new List<SpecificDeviceManagerBaseViewModel>
            {
                new FlickerFusionDeviceManager(),
            };
        }
    }
}
