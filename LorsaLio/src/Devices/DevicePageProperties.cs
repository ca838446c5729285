using LorsaLio.AppStructure;

namespace LorsaLio
{
    /// <summary>
    /// Builds the device list page of a device family. The page type is the one the app registered
    /// for the family's view model with ViewFactory.RegisterPage.
    /// </summary>
    public class DevicePageProperties
    {
        /// <summary>
        /// Refreshes the family's lists (paired devices, no selection, no earlier scan results) and
        /// returns its registered page bound to it.
        /// </summary>
        public Page CreatePage(SpecificDeviceManagerBaseViewModel viewModel)
        {
            viewModel.LoadPairedDevices();
            return ViewFactory.CreatePage(viewModel);
        }
    }
}
