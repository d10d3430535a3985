// Stand-in for the phone's camera card scanner (Plugin.PayCards): the user types what the camera
// would read from the card.
using System.Threading.Tasks;
using Plugin.PayCards;

namespace Phone
{
    public class PhoneCardScanner : IPayCardsRecognizerService
    {
        /// <summary>An empty card number cancels the scan (TaskCanceledException).</summary>
        public async Task<PayCard> ScanAsync()
        {
            PhoneConsole.Show("Card scanner: hold the card in front of the camera.");
            var number = ((await PhoneConsole.Ask("Card number the camera reads (empty = cancel):")) ?? string.Empty).Trim();
            if (number.Length == 0)
            {
                throw new TaskCanceledException("Card scan cancelled.");
            }

            var expiry = ((await PhoneConsole.Ask("Expiry the camera reads, MM/YY (empty = not read):")) ?? string.Empty).Trim();
            var holder = ((await PhoneConsole.Ask("Card holder name the camera reads (empty = not read):")) ?? string.Empty).Trim();
            return new PayCard { CardNumber = number, ExpirationDate = expiry, HolderName = holder };
        }
    }
}
