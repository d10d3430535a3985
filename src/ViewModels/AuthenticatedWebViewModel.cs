using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// Signed-in web page: asks the API for the page address of the requested target, which the
    /// view then opens.
    /// </summary>
    public class AuthenticatedWebViewModel : BaseViewModel<WebViewRequest>
    {
        WebViewRequest _request;
        WebViewResponse _page;

        public AuthenticatedWebViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Title => _request?.Title;

        public override string ScreenName => "authenticated_web";

        public WebViewResponse Page
        {
            get => _page;
            private set => SetProperty(ref _page, value);
        }

        public override void Prepare(WebViewRequest parameter)
        {
            _request = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            Page = await DataCall(ct => DataService.GetWebViewResponse(_request.WebViewTarget, ct));
        }
    }
}
