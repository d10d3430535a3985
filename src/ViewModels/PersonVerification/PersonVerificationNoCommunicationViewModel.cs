/*
 * Shows the screen for a member who has no way to receive a verification code. It holds no state
 * of its own. Once the view has appeared, it sends one close hint naming both the code entry and
 * member selection view models to the navigation service.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.PersonVerification
{
    public class PersonVerificationNoCommunicationViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public PersonVerificationNoCommunicationViewModel(IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override string ScreenName => "person_verification_no_communication";
        
        public override async Task Initialize()
        {
            // Only the base initialisation runs; this screen loads no data.
            await base.Initialize();
        }
        
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // ChangePresentation only works on viewAppeared or later.
            _navigationService.ChangePresentation(new CloseViewModelsPresentationHint { ViewModelTypes = { typeof(PersonVerificationCodeEntryViewModel), typeof(PersonVerificationMemberSelectionViewModel) } });
        }
    }
}
