/*
 * Holds one message asking the user to allow location access in Settings for Bluetooth discovery.
 */
namespace FlickerFusionApp;

/// <summary>
/// App-wide message texts.
/// </summary>
public static class Constants
{
    public const string ERR_MSG_NO_LOCATION_ACCESS_ALERT_IN_SETTINGS = "Flicker Fusion App needs location access to find Bluetooth devices. Please allow it in Settings.";
}
