/*
 * Confirms that a dependant web form was sent, then tidies the navigation stack. When the view
 * appears, it asks the navigation service to close six earlier screens of the flow. Initialize
 * fills the body text and fires the dashboard's refresh hook if one is set. The back command
 * closes only this screen. The close command first sends a hint naming the members screen and then
 * closes this screen.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.Membership;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantWebFormSuccessViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;
        private Person _person;

        public DependantWebFormSuccessViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdateInitiated;

        public override string ScreenName
            => "dependant_web_form_success";

        string _bodyLabel;

        public string BodyLabel
        {
            get => _bodyLabel;
            private set
            {
                if (string.Equals(_bodyLabel, value, System.StringComparison.Ordinal))
                    return;

                _bodyLabel = value;
                RaisePropertyChanged(() => BodyLabel);
            }
        }

        public IMvxAsyncCommand BackToPeopleCoveredCommand
            => new MvxAsyncCommand(BackToPeopleCovered);

        /// <summary>
        /// ViewAppeared can run each time the view comes back into view, so the same presentation
        /// hint may be sent more than once.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The hint lists view model types; whatever presenter handles it decides which screens
            // actually close.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(DependantFamilyCoverSummaryViewModel));
            hint.ViewModelTypes.Add(typeof(DependantFamilyCoverDateViewModel));
            hint.ViewModelTypes.Add(typeof(DependantFamilyCoverViewModel));
            hint.ViewModelTypes.Add(typeof(StudentStatusViewModel));
            hint.ViewModelTypes.Add(typeof(DependantCoverageViewModel));
            hint.ViewModelTypes.Add(typeof(AboutYAMViewModel));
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
            // The body text names the dependant, so it relies on Prepare having stored _person
            // first.
            BodyLabel = string.Format(Resources.DependantWebFormSuccessBodyText, _person.GivenName);
            
            // The refresh is a static callback on the dashboard and is skipped when nothing has
            // registered one.
            if (DashboardViewModel.RefreshDependantNotifications != null)
                DashboardViewModel.RefreshDependantNotifications.Invoke();
        }

        private async Task BackToPeopleCovered()
        {
            // Closes only this screen, leaving the screens below it as the earlier hint left them.
            await _navigationService.Close(this);
        }

        public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(Close);

        private async Task Close()
        {
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(MembersViewModel));
            // The hint is awaited before this screen closes, so the members screen is handled
            // first.
            await _navigationService.ChangePresentation(hint);

            await _navigationService.Close(this);
        }
    }
}
