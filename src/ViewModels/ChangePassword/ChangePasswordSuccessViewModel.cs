/*
 * Shows the confirmation screen after a password change, choosing its message from the update
 * response given to Prepare. When the view appears it logs an analytics event and asks the
 * navigation service to close the current-password and new-password screens. From here the sign-in
 * command opens the sign-in screen.
 */
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.ChangePassword
{
    [Helpers.AllowAnonymousAccess]
    public class ChangePasswordSuccessViewModel : BaseViewModel<Models.UpdatePasswordResponse>
    {
        #region Constructors

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;

        private readonly Services.IAnalyticsService _analyticsService;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="bvmConstructor">The basic view constructor model.</param>
        public ChangePasswordSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #endregion
        

        public override string Title => Resources.ChangePassword;

        public override string ScreenName => "change_password_successful";

        private string successMessage;

        public string SuccessMessage
        {
            get => this.successMessage;
            private set
            {
                if (string.Equals(this.successMessage, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.successMessage = value;
                RaisePropertyChanged(() => SuccessMessage);
            }
        }

        #region Commands

        /// <summary>
        /// A new command object is built each time this property is read.
        /// </summary>
        public MvvmCross.Commands.IMvxAsyncCommand SignInCommand => new MvvmCross.Commands.MvxAsyncCommand(SignIn);

        #endregion

        #region Command execution

        public override void Prepare(Models.UpdatePasswordResponse parameter)
        {
            // Only an explicit true counts as verified. A null response, or a flag that is null or
            // false, falls to the message asking the user to wait before signing in.
            if(parameter?.PasswordChangeVerified == true)
            {
                SuccessMessage = Resources.YouMayNowSignInWithYourNewPassword;
            }
            else
            {
                SuccessMessage = Resources.PleaseAllowUpTo2MinutesBeforeSigningIn;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _analyticsService.LogEvent("change_password_successful");
            // The earlier change-password steps are named by view model type in a presentation
            // hint, and the navigation service passes that hint on to the presenter to close them.
            var presentationHint = new Helpers.CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(NewPasswordViewModel));
            presentationHint.ViewModelTypes.Add(typeof(CurrentPasswordViewModel));
            _navigationService.ChangePresentation(presentationHint);
        }


        private async Task SignIn()
        {
            await _navigationService.Navigate<SignInViewModel>();
        }


        #endregion
    }
}
