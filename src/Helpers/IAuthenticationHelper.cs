/*
 * Holds a settable authenticated flag, an AuthenticatedChanged event, and a method that raises
 * that event.
 */
using MvvmCross.IoC;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public interface IAuthenticationHelper
    {
        bool IsAuthenticated { get; set; }
        event System.EventHandler AuthenticatedChanged;
        void InvokeAuthenticatedChanged();
    }
}
