/*
 * Gives the device bar the flicker fusion manager, read from the DeviceManager singleton on each
 * access.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.UserControls.DeviceBar;

public class DeviceBarViewModel : LorsaLio.AppStructure.BaseViewModel
{
    public FlickerFusionDeviceManager FlickerFusionManager => DeviceManager.Instance.FlickerFusionManager;
    
    public DeviceBarViewModel()
    {
    }
}
