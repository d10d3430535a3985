/*
 * Shows the registration success screen, clears the registration screens behind it, and sends the
 * user on to sign in.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class RegisterSuccessViewModel
        : BaseViewModel
    {
        #region Fields

        private readonly IMvxNavigationService _navigationService;
        #endregion

        public RegisterSuccessViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            // The navigation service is injected directly here rather than taken from the base
            // constructor bundle.
            this._navigationService = navigationService;
        }

        public override string Title => Resources.Register;

        public override string ScreenName => "register_success";

        #region Commands

        /// <summary>
        /// The expression body creates a new command on each read.
        /// </summary>
        public IMvxAsyncCommand SignInCommand => new MvxAsyncCommand(this.SignIn);


        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // On appearing, it hands the presenter a close hint listing the registration and
            // password code screens that lead here.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(RegisterViewModel));
            hint.ViewModelTypes.Add(typeof(RegisterSelectCommunicationViewModel));
            hint.ViewModelTypes.Add(typeof(ResetPasswordCodeEntryViewModel));
            hint.ViewModelTypes.Add(typeof(RegisterPasswordCodeErrorViewModel));
            hint.ViewModelTypes.Add(typeof(RegisterEnterPasswordViewModel));

            this._navigationService.ChangePresentation(hint);
        }
        #endregion

        /// <summary>
        /// The root navigation is awaited first, so sign-in opens only after the root screen has
        /// been reached.
        /// </summary>
        private async Task SignIn()
        {
             await this._navigationService.Navigate<RootViewModel>();
             await this._navigationService.Navigate<SignInViewModel>();
        }
    }
}
