// The phone's mail app (Xamarin.Essentials.Interfaces.IEmail): the console phone prints the message it would compose.
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneEmail : IEmail
    {
        public Task ComposeAsync(EmailMessage message)
        {
            PhoneConsole.Show($"Mail: new message {message}");
            return Task.CompletedTask;
        }
    }
}
