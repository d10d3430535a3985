/*
 * Shows a dependant's cover status as a heading, a description and optional review or transfer
 * buttons. The caller must first supply the person through Prepare, because Title, Subtitle,
 * Initialize and all three commands use that stored person without a null check. Initialize loads
 * the plan and then three pending-callback flags for the person. It picks one wording and button
 * set from the person's flags. A pending callback then hides both buttons and shows a message in
 * their place. Each command navigates onward with the same Person instance, which carries the
 * extended-plan flag set during Initialize.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantCoverageViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;
        private Person _person;

        private string _heading;
        public string Heading
        {
            get => _heading;
            private set
            {
                // The two-string overload compares ordinally; the setter raises the change
                // notification only when the text actually changes.
                if (string.Equals(_heading, value))
                    return;
                _heading = value;
                RaisePropertyChanged();
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            private set
            {
                if (string.Equals(_description, value))
                    return;
                _description = value;
                RaisePropertyChanged();
            }
        }

        public DependantCoverageViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title
        {
            get
            {
                // When Xamarin.Essentials reports no known platform, a fixed title is returned
                // without the person's name.
                if (DeviceInfo.Platform == DevicePlatform.Unknown)
                    return Resources.PeopleCovered;
                return string.Format(Resources.DependantCoverageTitle, _person.FullName);
            }
        }

        public override string Subtitle
        {
            get
            {
                return _person.FullName;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "dependant_cover";
            }
        }

        public override string BackButtonText
        {
            get => Resources.Back;
        }

        private bool _showReview;
        public bool ShowReview
        {
            get => _showReview;
            private set
            {
                if (_showReview == value)
                    return;
                _showReview = value;
                RaisePropertyChanged();
            }
        }

        private bool _showTransfer;
        public bool ShowTransfer
        {
            get => _showTransfer;
            private set
            {
                if (_showTransfer == value)
                    return;
                _showTransfer = value;
                RaisePropertyChanged();
            }
        }

        private bool _showCallbackMessage;
        public bool ShowCallbackMessage
        {
            get => _showCallbackMessage;
            private set
            {
                if (_showCallbackMessage == value)
                    return;
                _showCallbackMessage = value;
                RaisePropertyChanged();
            }
        }


        private string _callbackMessage;
        public string CallbackMessage
        {
            get => _callbackMessage;
            set
            {
                if (string.Equals(_callbackMessage, value))
                    return;
                _callbackMessage = value;
                RaisePropertyChanged();
            }
        }

        public IMvxAsyncCommand ReviewCoverCommand
        {
            // The third argument allows concurrent executions, so repeated taps can start
            // overlapping navigations for review and transfer. EndCoverCommand uses the default
            // and does not allow them.
            get { return new MvxAsyncCommand(ReviewCover, null, true); }
        }

        public IMvxAsyncCommand TransferCoverCommand
        {
            get { return new MvxAsyncCommand(TransferCover, null, true); }
        }

        public IMvxAsyncCommand EndCoverCommand
        {
            get { return new MvxAsyncCommand(EndCover); }
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Person parameter)
        {
            // The person is kept for the whole screen's life and is the object handed to every
            // follow-up screen.
            _person = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            var plan = await DataCall(DataService.GetPlan);
            // With no plan, none of the heading, description or button flags are set, so they keep
            // their defaults: null text and hidden buttons.
            if (plan == null)
                return;
            // The three callback checks run one after another, each awaited before the next
            // starts.
            var hasTransferCoverCallback = await DataCall(ct => DataService.HasTransferCoverCallback(_person.PersonId, ct));
            var hasExtendedCoverCallback = await DataCall(ct => DataService.HasExtendedCoverCallback(_person.PersonId, ct));
            var hasEndCoverCallback = await DataCall(ct => DataService.HasEndCoverCallback(_person.PersonId, ct));
            // The plan counts as extended when its membership class code ends in "X" in any letter
            // case. For example, "FAMX" and "famx" give true. Any null along the chain gives
            // false.
            _person.CurrentPlanIsExtended = plan.ProductRate?.MembershipClass?.Code?.EndsWith("X", System.StringComparison.InvariantCultureIgnoreCase) == true;

            if(_person.IsCoveredOverride)
            {
                // The branches are tested in order and only the first match applies, so a cover
                // override wins over every other flag.
                Heading = string.Format(Resources.DependantCoverageNoExpiryHeading, _person.GivenName);
                Description = string.Format(Resources.DependantCoverageNoExpiryDescription, _person.GivenName);
                ShowReview = false;
            }
            else if (!_person.IsDependantOverride && !_person.IsStudent && _person.ShowCoverExpires)
            {
                // This branch is for a dependant who is neither an override nor a student and has
                // an expiry date to show. It offers the review button.
                Heading = string.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
                Description = string.Format(Resources.ChildDependantExpiringDescription, GlobalSettings.DependantManagementSettings.ChildEndAge, GlobalSettings.DependantManagementSettings.StudentEndAge);
                ShowReview = true;
            }
            else if (_person.IsDependantOverride && _person.ShowCoverExpires)
            {
                // Only ShowTransfer is set here. ShowReview keeps whatever value it already had,
                // which is false on a freshly created view model.
                Heading = string.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
                Description = string.Format(Resources.DependantMaxAgeExpiringDescription, _person.GivenName);
                ShowTransfer = true;
            }
            else if (!_person.IsDependantOverride && _person.IsStudent && _person.ShowCoverExpires)
            {
                // A student who is not an override and has an expiry date to show is offered
                // transfer, not review.
                Heading = string.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
                Description = string.Format(Resources.DependantCoveredOverrideDescription, _person.GivenName);
                ShowTransfer = true;
            }
            else if (_person.IsStudent && _person.RequiresStudentDeclarationRenewal)
            {
                // Every student with an expiry date to show is caught by an earlier branch. So
                // this branch, and the next one, apply only when no cover expiry is shown.
                Heading = string.Format(Resources.StudentDependantCoverageExpiresOnHeading, _person.GivenName, _person.DateStudentDeclarationExpires, _person.DateStudentCoverExpires);
                Description = string.Format(Resources.StudentDependantRenewalDescription, GlobalSettings.DependantManagementSettings.ChildEndAge, GlobalSettings.DependantManagementSettings.StudentEndAge);
                ShowReview = true;
            }
            else if (!_person.IsDependantOverride && _person.IsStudent)
            {
                // A non-override student who needs no declaration renewal sees the student dates
                // with no action offered.
                Heading = string.Format(Resources.StudentDependantCoverageExpiresOnHeading, _person.GivenName, _person.DateStudentDeclarationExpires, _person.DateStudentCoverExpires);
                Description = string.Format(Resources.StudentDependantNoActionDescription, GlobalSettings.DependantManagementSettings.ChildEndAge, GlobalSettings.DependantManagementSettings.StudentEndAge);
                ShowReview = false;
            }
            else if (_person.IsDependantOverride)
            {
                // This branch is reached by overrides with no expiry shown, including override
                // students who need no renewal.
                Heading = string.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
                Description = string.Format(Resources.ExtendedDependantNoActionDescription, GlobalSettings.DependantManagementSettings.StudentEndAge);
                ShowReview = false;
            }
            else
            {
                // The remaining case is a non-student, non-override dependant with no expiry
                // shown. No action is offered.
                Heading = string.Format(Resources.DependantCoverageExpiresOnHeading, _person.GivenName, _person.DateCoverExpires);
                Description = string.Format(Resources.ChildDependantNoActionDescription, GlobalSettings.DependantManagementSettings.ChildEndAge, GlobalSettings.DependantManagementSettings.StudentEndAge);
                ShowReview = false;
            }

            // Only one callback message is shown. The extended cover callback takes priority over
            // transfer, and transfer over end. For example, with both extended and transfer
            // callbacks pending, the extended message is shown.
            if(hasExtendedCoverCallback)
            {
                ShowReview = false;
                ShowTransfer = false;
                ShowCallbackMessage = true;
                CallbackMessage = Resources.ExtendedFamilyCallbackMessage;
            }
            else if(hasTransferCoverCallback)
            {
                ShowReview = false;
                ShowTransfer = false;
                ShowCallbackMessage = true;
                CallbackMessage = Resources.DependantTransferCoverCallbackMessage;
            }
            else if(hasEndCoverCallback)
            {
                ShowReview = false;
                ShowTransfer = false;
                ShowCallbackMessage = true;
                CallbackMessage = Resources.DependantEndCoverCallbackMessage;
            }
        }

        private async Task ReviewCover()
        {
            // All three navigations pass the same Person instance held by this screen.
            await _navigationService.Navigate<StudentStatusViewModel, Person>(_person);
        }

        private async Task TransferCover()
        {
            await _navigationService.Navigate<DependantTransferCoverInfoViewModel, Person>(_person);
        }

        private async Task EndCover()
        {
            await _navigationService.Navigate<DependantEndCoverViewModel, Person>(_person);
        }
    }
}
