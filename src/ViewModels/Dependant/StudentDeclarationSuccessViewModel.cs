/*
 * Shows the confirmation after a student declaration is submitted for a dependant. Prepare stores
 * the person, builds the body text from their given name and calls the dashboard's static
 * dependant-notification refresh when one is assigned. When the view appears it logs an event and
 * asks the presenter to close the declaration, status and coverage screens. The back command only
 * closes this screen. The close command first closes the members screen through a presentation
 * hint, then closes this one.
 */
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class StudentDeclarationSuccessViewModel : BaseViewModel<Models.Person>
    {
        #region Constructors

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="bvmConstructor">The basic view constructor model.</param>
        public StudentDeclarationSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        #endregion

        #region Private Properties

        private Models.Person _person;

        #endregion

        public override string Title => Resources.StudentUpdateInitiated;

        public override string ScreenName => "dependant_student_declaration_success";

        /// <summary>
        /// Null until Prepare has stored a person.
        /// </summary>
        public string StudentName => _person?.FullName;

        private string bodyLabel;

        public string BodyLabel
        {
            get => this.bodyLabel;
            private set
            {
                if (string.Equals(this.bodyLabel, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.bodyLabel = value;
                RaisePropertyChanged(() => BodyLabel);
            }
        }

        public MvvmCross.Commands.IMvxAsyncCommand BackToPeopleCoveredCommand => new MvvmCross.Commands.MvxAsyncCommand(BackToPeopleCovered);

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            AnalyticsService.LogEvent("dependant_family_cover_successful");
            // Each of the three earlier screens in the student flow is added by type, so one hint
            // closes them together.
            Helpers.CloseViewModelsPresentationHint presentationHint = new Helpers.CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(StudentDeclarationViewModel));
            presentationHint.ViewModelTypes.Add(typeof(StudentStatusViewModel));
            presentationHint.ViewModelTypes.Add(typeof(DependantCoverageViewModel));
            _navigationService.ChangePresentation(presentationHint, default);
        }
        #region MvvmCross lifetime

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Models.Person parameter)
        {
            _person = parameter;
            // Prepare needs a non-null person, because GivenName is read directly and fills the
            // placeholder in the success text.
            BodyLabel = string.Format(Resources.StudentDeclarationSuccess, _person.GivenName);
            // The static refresh hook is optional. It runs only when something has assigned it.
            if (DashboardViewModel.RefreshDependantNotifications != null)
            {
                DashboardViewModel.RefreshDependantNotifications();
            }
        }

        #endregion

        #region Commands

        private async Task BackToPeopleCovered()
        {
            await _navigationService.Close(this);
        }


        public override MvvmCross.Commands.IMvxAsyncCommand CloseCommand => new MvvmCross.Commands.MvxAsyncCommand(Close);

        private async Task Close()
        {
            // The members screen is closed by hint and awaited first; only after that does this
            // view model close itself.
            Helpers.CloseViewModelsPresentationHint presentationHint = new Helpers.CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(Membership.MembersViewModel));
            await _navigationService.ChangePresentation(presentationHint);
            await _navigationService.Close(this);
        }

        #endregion
    }
}
