// Stands for Xamarin.Essentials' network-state types.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Only Internet exists here, so default(NetworkAccess) is Internet, while in
    /// Xamarin.Essentials it is Unknown.
    /// </summary>
    public enum NetworkAccess
    {
        Internet
    }

    public class ConnectivityChangedEventArgs : System.EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }
}
