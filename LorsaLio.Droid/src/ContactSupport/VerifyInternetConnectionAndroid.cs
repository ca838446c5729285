/*
 * Answers whether the device has a network connection, treating Wi-Fi or data as connected and
 * every other state or error as not connected.
 */
using LorsaLio.ContactSupport;

namespace LorsaLio.Droid.ContactSupport
{
    public class VerifyInternetConnectionAndroid : IVerifyInternetConnection
    {
        public bool IsInternetConnected
        {
            get
            {
                try
                {
                    NetworkStatusMonitor networkStatusMonitor = new NetworkStatusMonitor();
                    // Each State read queries the system again, so the two checks can see
                    // different results.
                    if (networkStatusMonitor.State == NetworkState.ConnectedWifi || networkStatusMonitor.State == NetworkState.ConnectedData)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
