/*
 * Lets a user whose membership lists several people choose which person the app acts for. Prepare
 * stores optional deep link parameters, and Initialize loads the membership and exposes its
 * people. Choosing a person saves its id, starts a device details update, navigates to the root
 * and replays any deep link. When the view appears it hands the presenter a close hint listing the
 * earlier sign-in screens. When the view is destroyed it cancels a pending close completion
 * source.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.SignIn;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class MemberSelectionViewModel
        : BaseViewModel<ViewModelNavigationParameters, Person>
    {
        #region Fields

        private readonly IMvxNavigationService _navigationService;
        private readonly IDeepLinkHelper _deepLinkHelper;
        private ViewModelNavigationParameters _viewModelNavigationParameters;
        /// <summary>
        /// Completion source that a caller can set and await; ViewDestroy cancels it if it is still
        /// pending when the view finishes.
        /// </summary>
        private TaskCompletionSource<object> closeCompletionSource;
        private IList<Person> people;

        #endregion

        #region Constructors

        public MemberSelectionViewModel(
            IBvmConstructor bvmConstructor,
            IDeepLinkHelper deepLinkHelper)
            : base(bvmConstructor)
        {
            this._navigationService = bvmConstructor.NavigationService;
            this._deepLinkHelper = deepLinkHelper;
        }

        #endregion

        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => this.closeCompletionSource;
            set
            {
                if (Equals(this.closeCompletionSource, value))
                {
                    return;
                }

                this.closeCompletionSource = value;
                this.RaisePropertyChanged(() => this.CloseCompletionSource);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancels only when the view is finishing and the task has not already completed or
            // faulted, so an earlier outcome stays in place.
            if (viewFinishing && this.CloseCompletionSource != null && !this.CloseCompletionSource.Task.IsCompleted &&
                !this.CloseCompletionSource.Task.IsFaulted)
            {
                this.CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }

        public override string ScreenName => "sign_in_member_select";

        public IList<Person> People
        {
            get => this.people;
            private set
            {
                if (Equals(this.people, value))
                {
                    return;
                }

                this.people = value;
                this.RaisePropertyChanged(() => this.People);
            }
        }

        #region Commands

        public IMvxAsyncCommand<Person> PersonSelectedCommand =>
            new MvxAsyncCommand<Person>(this.PersonSelected);

        #endregion

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// Parameters may be null when no deep link is pending; PersonSelected checks for that.
        /// </summary>
        public override void Prepare(ViewModelNavigationParameters parameter)
        {
            this._viewModelNavigationParameters = parameter;
        }
        
        public override async Task Initialize()
        {
            await base.Initialize();

            var membership = await this.DataCall(this.DataService.GetMembership);

            // People is replaced as a whole list, and the setter raises a change only when the
            // reference differs.
            this.People = membership.People;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The listed types are the sign-in steps that can come before this screen, including
            // the biometrics and trusted device screens.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(RegisterViewModel));
            hint.ViewModelTypes.Add(typeof(SignInViewModel));
            hint.ViewModelTypes.Add(typeof(BiometricsViewModel));
            hint.ViewModelTypes.Add(typeof(TrustedDeviceViewModel));

            this._navigationService.ChangePresentation(hint);
        }

        private async Task PersonSelected(Person person)
        {
            await this.UserSettings.SetPersonId(person.PersonId);

            _ = this.BackgroundDataCall(this.DataService.UpdateDeviceDetails);

            // Root navigation runs on any known platform, or whenever there is no deep link; only
            // an unknown platform with a deep link goes straight to the link.
            if (this.DeviceInfo.Platform != DevicePlatform.Unknown || this._viewModelNavigationParameters == null)
            {
                await this._navigationService.Navigate<RootViewModel>();
            }

            if (this._viewModelNavigationParameters != null)
            {
                //No major reason for this delay, but making it to make it clear it is not a issue of threads
                await Task.Delay(100);
                await this._deepLinkHelper.NavigationToDeeplink(this._viewModelNavigationParameters);
            }
        }
    }
}
