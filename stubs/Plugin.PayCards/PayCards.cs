// Stands for the Plugin.PayCards library: the camera card scanner and the card it reads, with only
// the members the core uses.
using System.Threading.Tasks;

namespace Plugin.PayCards
{
    public interface IPayCardsRecognizerService
    {
        /// <summary>The card read by the camera; a cancelled scan throws TaskCanceledException.</summary>
        Task<PayCard> ScanAsync();
    }

    public class PayCard
    {
        public string CardNumber { get; set; }
        /// <summary>As printed on the card, MM/YY.</summary>
        public string ExpirationDate { get; set; }
        public string HolderName { get; set; }
    }
}
