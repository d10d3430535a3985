// The phone's dialer (Xamarin.Essentials.Interfaces.IPhoneDialer): the console phone prints the number it would dial.
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhonePhoneDialer : IPhoneDialer
    {
        public void Open(string number) => PhoneConsole.Show($"Dialer: {number}");
    }
}
