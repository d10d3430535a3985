/*
 * Anonymous screen whose only behaviour beyond the base view model is in ViewAppeared. Each time
 * the view appears, it builds a presentation hint naming MFACodeEntryViewModel and SignInViewModel
 * and hands it to the navigation service, which closes those two screens behind this one.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class MfaNoCommunicationViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public MfaNoCommunicationViewModel(IMvxNavigationService navigationService,
                                           IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override string ScreenName => "mfa_no_communication";

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var presentationHint = new CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(MFACodeEntryViewModel));
            presentationHint.ViewModelTypes.Add(typeof(SignInViewModel));
           
            // Runs after base.ViewAppeared, so the base handling finishes before the earlier
            // screens are closed.
            _navigationService.ChangePresentation(presentationHint);
        }
    }
}
