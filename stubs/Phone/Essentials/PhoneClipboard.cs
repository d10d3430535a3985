// The phone's clipboard (Xamarin.Essentials.Interfaces.IClipboard): keeps the copied text and shows it.
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneClipboard : IClipboard
    {
        /// <summary>The text last copied.</summary>
        public string Text { get; private set; }

        public Task SetTextAsync(string text)
        {
            Text = text;
            PhoneConsole.Show($"Copied to clipboard: {text}");
            return Task.CompletedTask;
        }
    }
}
