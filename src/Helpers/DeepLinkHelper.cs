using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Holds deep links back until the app has started, and opens a link's screen with the link's
    /// parameters.
    /// </summary>
    public class DeepLinkHelper : IDeepLinkHelper
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxNavigationService _navigationService;
        private readonly TaskCompletionSource<bool> _appHasInitialised = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DeepLinkHelper(IMvxViewModelLoader viewModelLoader, IMvxNavigationService navigationService)
        {
            _viewModelLoader = viewModelLoader;
            _navigationService = navigationService;
        }

        public MvxViewModelInstanceRequest CreateViewModelRequest(ViewModelNavigationParameters viewModelNavigationParameters)
        {
            var request = new MvxViewModelInstanceRequest(viewModelNavigationParameters.ViewModelType);
            // Only a view model that takes the navigation parameters is prepared with them; a link
            // that names its document type hands its screen a submission of that type.
            request.ViewModelInstance = typeof(IMvxViewModel<ViewModelNavigationParameters>).IsAssignableFrom(viewModelNavigationParameters.ViewModelType)
                ? _viewModelLoader.LoadViewModel(request, viewModelNavigationParameters, null, null)
                : viewModelNavigationParameters.Parameters.TryGetValue("documenttype", out var documentType)
                    ? _viewModelLoader.LoadViewModel(request, new DocumentSubmission { DocumentType = new DocumentType { Name = documentType } }, null, null)
                    : _viewModelLoader.LoadViewModel(request, null, null);
            return request;
        }

        public async Task NavigationToDeeplink(ViewModelNavigationParameters viewModelNavigationParameters)
        {
            await WaitForAppToInitialise();
            await _navigationService.Navigate(CreateViewModelRequest(viewModelNavigationParameters));
        }

        public Task WaitForAppToInitialise()
        {
            return _appHasInitialised.Task;
        }

        public void SetAppHasInitilised()
        {
            // Both the start and the root screen report it, so later calls are ignored.
            _appHasInitialised.TrySetResult(true);
        }
    }
}
