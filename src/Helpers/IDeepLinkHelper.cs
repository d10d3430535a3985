using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Navigation from a deep link should wait until SetAppHasInitilised has been called, or the
    /// target may open before app startup is done.
    /// </summary>
    public interface IDeepLinkHelper
    {
        /// <summary>
        /// Creates the view model to navigate to.
        /// </summary>
        /// <returns>The view model to navigate to.</returns>
        /// <param name="viewModelNavigationParameters">View model navigation parameters.</param>
        MvxViewModelInstanceRequest CreateViewModelRequest(ViewModelNavigationParameters viewModelNavigationParameters);

        /// <summary>
        /// Awaits this together with WaitForAppToInitialise when a link arrives before startup has
        /// finished.
        /// </summary>
        Task NavigationToDeeplink(ViewModelNavigationParameters viewModelNavigationParameters);

        /// <summary>
        /// Waits for App to initialise.
        /// </summary>
        /// <returns>The for app to initialise.</returns>
        Task WaitForAppToInitialise();
        /// <summary>
        /// Releases whatever is awaiting WaitForAppToInitialise, so it has to be called once setup
        /// is complete.
        /// </summary>
        void SetAppHasInitilised();
    }
}
