/*
 * Confirmation screen shown after a transfer request, given the Person the request was for. When
 * the view appears it logs an analytics event and sends a hint naming the screens of the transfer
 * and coverage flows to close. Initialize decides ShowTransfer from the person's flags and then
 * triggers the dashboard's dependant notification refresh. Close sends a hint naming
 * MembersViewModel before closing this screen, while BackToPeopleCovered only closes this screen.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;
using static Fusion.MobileHealthFund.Core.ViewModels.DashboardViewModel;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverSuccessViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;
        private Person _person;

        private bool _showTransfer;

        public DependantTransferCoverSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }
        
        public override string Title => Resources.TransferInitiated;

        public override string ScreenName => "dependant_transfer_cover_success";

        /// <summary>
        /// Throws if Prepare(parameter) has not supplied a person.
        /// </summary>
        public string DependantName => _person.GivenName;

        public bool ShowTransfer
        {
            get => _showTransfer;
            private set
            {
                if (_showTransfer == value)
                    return;

                _showTransfer = value;
                RaisePropertyChanged(() => ShowTransfer);
            }
        }
        public IMvxAsyncCommand BackToPeopleCoveredCommand => new MvxAsyncCommand(BackToPeopleCovered, null, false);

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            AnalyticsService.LogEvent("dependant_family_cover_successful");
            // The hint lists every earlier screen of the flow, from summary back to coverage, so
            // they are dismissed once the result is on screen.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverSummaryViewModel));
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverTypeViewModel));
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverAddressViewModel));
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverPersonDetailsViewModel));
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverInfoViewModel));
            hint.ViewModelTypes.Add(typeof(DependantTransferCoverViewModel));
            hint.ViewModelTypes.Add(typeof(DependantFamilyCoverViewModel));
            hint.ViewModelTypes.Add(typeof(StudentStatusViewModel));
            hint.ViewModelTypes.Add(typeof(DependantCoverageViewModel));
            _navigationService.ChangePresentation(hint);
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Person parameter)
        {
            _person = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Equivalent to ShowCoverExpires and (IsDependantOverride or IsStudent): for example,
            // with no override, not a student and ShowCoverExpires true, the else branch sets
            // false.
            if (_person.IsDependantOverride && _person.ShowCoverExpires)
            {
                ShowTransfer = true;
            }
            else if (!_person.IsDependantOverride && _person.IsStudent &&  _person.ShowCoverExpires)
            {
                ShowTransfer = true;
            }
            else
            {
                ShowTransfer = false;
            }

            // Static delegate from DashboardViewModel; the null-conditional call does nothing when
            // nobody has subscribed.
            RefreshDependantNotifications?.Invoke();

        }

        private async Task BackToPeopleCovered()
        {
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Replaces the base close action so that closing here goes through the members hint below.
        /// </summary>
        public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(Close, null, false);

        private async Task Close()
        {
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(MembersViewModel));
            await _navigationService.ChangePresentation(hint);
            await _navigationService.Close(this);
        }
    }
}
