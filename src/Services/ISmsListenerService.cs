using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Implemented by the platform: listens for the SMS carrying a one-time code.
    /// </summary>
    public interface ISmsListenerService
    {
        /// <summary>
        /// Completes with the code read from the next matching SMS.
        /// </summary>
        Task<string> GetSmsCode();
    }
}
