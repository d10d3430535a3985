// The phone's network state (Xamarin.Essentials.Interfaces.IConnectivity): the console phone is online and stays so.
using System;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;

        /// <summary>Never raised: the console phone's network does not change.</summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }
}
