/*
 * Classifies the device's current connection as Wi-Fi, other data, disconnected or unknown by
 * asking Android's connectivity service for the active network. Each read of State runs a fresh
 * query, so the stored field only keeps the latest result.
 */
using System;
using Android.Content;
using Android.Net;
using LorsaLio;

namespace LorsaLio.Droid.ContactSupport
{
    public class NetworkStatusMonitor
    {
        private NetworkState state;
        public NetworkState State
        {
            get
            {
                UpdateNetworkStatus();
                return state;
            }
        }

        public void UpdateNetworkStatus()
        {
            try
            {
                // Reset first, so a failure partway through leaves the result as Unknown rather
                // than a stale value.
                state = NetworkState.Unknown;
                var connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);
                if (connectivityManager.ActiveNetworkInfo != null)
                {
                    NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
                    if (networkInfo.IsConnectedOrConnecting)
                    {
                        // Any connected type other than Wi-Fi, such as mobile or Ethernet, counts
                        // as data.
                        state = networkInfo.Type == ConnectivityType.Wifi ? NetworkState.ConnectedWifi : NetworkState.ConnectedData;
                    }
                    else
                    {
                        state = NetworkState.Disconnected;
                    }
                }
                else
                {
                    state = NetworkState.Disconnected;
                }
            }
            catch (Exception exc)
            {
                // Swallowed only when the shared handler reports it handled; otherwise the
                // original exception is rethrown.
                if (!ApplicationHelpers.HandleException(exc, true, ""))
                    throw;
            }
        }
    }

    public enum NetworkState
    {
        Unknown = 0,
        ConnectedWifi = 1,
        ConnectedData = 2,
        Disconnected = 3
    }
}
