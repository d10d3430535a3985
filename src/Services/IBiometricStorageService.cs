/*
 * Asynchronous contract for storing, reading and deleting one password per username.
 */
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Services
{
    public interface IBiometricStorageService
    {
        Task<bool> DeletePasswordForUsername(string username);
        Task<bool> SetPasswordForUsername(string username, string password);
        Task<string> GetPasswordForUsername(string username);
    }
}
