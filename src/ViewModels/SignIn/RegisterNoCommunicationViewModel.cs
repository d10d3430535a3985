/*
 * Anonymous register screen shown at step 2 with the send-code subtitle. Its step list follows the
 * MFA flow setting, while its step number is fixed. Each time the view appears, it asks the
 * navigation service to close RegisterViewModel and RegisterSelectCommunicationViewModel, so those
 * earlier register screens are removed behind it.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class RegisterNoCommunicationViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public RegisterNoCommunicationViewModel(IMvxNavigationService navigationService,
                                           IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override string Title => Resources.Register;

        public override string Subtitle => Resources.SendCode;

        public override string[] Steps => UsesNewMfaRegisterAndResetPasswordFlows ? StepsHelper.RegisterWithMFAFlow : StepsHelper.Register;

        /// <summary>
        /// Stays 2 in both step lists, unlike the password screen, whose step number depends on the
        /// flow.
        /// </summary>
        public override int CurrentStep => 2;

        public override string ScreenName => "register_no_communication";

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var presentationHint = new CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(RegisterViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RegisterSelectCommunicationViewModel));
           
            _navigationService.ChangePresentation(presentationHint);
        }
    }
}
