/*
 * Reports whether a sign-in attempt succeeded.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class SignInResult
    {
        public bool IsSuccess { get; set; }
    }
}
