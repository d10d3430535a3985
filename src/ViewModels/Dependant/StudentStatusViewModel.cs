/*
 * Asks whether a dependant is, or is still, a student and sends the user to the next step. Prepare
 * stores the person, and Initialize fills the heading, worded by IsStudent, and a description
 * carrying the configured student end age. Answering yes opens the student declaration screen with
 * the same person. Answering no chooses between the extended-family cover flow and the
 * transfer-cover flow from settings. When extended family cover is restricted to hospital cover,
 * that choice also depends on whether the member's plan has a hospital product.
 */
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class StudentStatusViewModel : BaseViewModel<Models.Person>
    {
        #region Constructors

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="bvmConstructor">The basic view constructor model.</param>
        public StudentStatusViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        #endregion

        #region Properties passed via Prepare

        private Models.Person _person;

        #endregion

        public override string Title
            => DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown
                ? Resources.PeopleCovered
                : Resources.ReviewStatus;

        public override string Subtitle
            => Resources.ReviewStatus;
        
        public override string ScreenName => "dependant_student_status";

        public override string BackButtonText => Resources.Back;

        private string heading;

        public string Heading
        {
            get => this.heading;
            private set
            {
                if (string.Equals(this.heading, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.heading = value;
                RaisePropertyChanged(() => Heading);
            }
        }

        private string description;

        public string Description
        {
            get => this.description;
            private set
            {
                if (string.Equals(this.description, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// IsStudent is read directly, so a person must have been supplied through Prepare before
        /// the view binds.
        /// </summary>
        public string StudentButtonText
            => _person.IsStudent ? Resources.YesTheyAreStillAStudent : Resources.YesTheyAreAStudent;

        /// <summary>
        /// Passing true as the third argument lets the command start again while an earlier run is
        /// still in progress; the no-student command below is built the same way.
        /// </summary>
        public MvvmCross.Commands.IMvxAsyncCommand StudentDeclarationCommand => new MvvmCross.Commands.MvxAsyncCommand(studentDeclaration, null, true);

        public MvvmCross.Commands.IMvxAsyncCommand NotStudentCommand => new MvvmCross.Commands.MvxAsyncCommand(notStudent, null, true);

        #region MvvmCross lifetime

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Models.Person parameter)
        {
            _person = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The given name fills the placeholder of whichever heading text IsStudent selects.
            // The description is filled from the end age in settings, not from the person.
            Heading = string.Format(_person.IsStudent ? Resources.IsDependantStillAStudent : Resources.IsDependantAStudent, _person.GivenName);
            Description = string.Format(Resources.StudentStatusDescription, GlobalSettings.DependantManagementSettings.StudentEndAge);

        }

        #endregion

        #region Commands

        private async Task studentDeclaration()
        {
            await _navigationService.Navigate<StudentDeclarationViewModel, Models.Person>(_person);
        }

        private async Task notStudent()
        {
            var familyExtendedRestricted = GlobalSettings.DependantManagementSettings.FamilyExtendedRestrictedToHospitalCover;
            if (familyExtendedRestricted)
            {
                // The plan is fetched only when the restriction setting is on. A null plan, or a
                // missing or blank hospital set code anywhere along the chain, counts as no
                // hospital cover.
                Models.Plan plan = await DataCall(ctx => DataService.GetPlan(ctx));
                bool hasHospitalCover = !string.IsNullOrWhiteSpace(plan?.ProductRate?.Product?.HospitalSetCode);

                // Without hospital cover the transfer flow is used whatever ShowExtendedFamilyFlow
                // says. With hospital cover, ShowExtendedFamilyFlow chooses between the two flows,
                // just as it does in the unrestricted branch.
                if (hasHospitalCover)
                {
                    if (GlobalSettings.DependantManagementSettings.ShowExtendedFamilyFlow)
                    {
                        await _navigationService.Navigate<DependantFamilyCoverViewModel, Models.Person>(_person);
                    }
                    else
                    {
                        await _navigationService.Navigate<DependantTransferCoverViewModel, Models.Person>(_person);
                    }
                }
                else
                {
                    await _navigationService.Navigate<DependantTransferCoverViewModel, Models.Person>(_person);
                }
            }
            else
            {
                if (GlobalSettings.DependantManagementSettings.ShowExtendedFamilyFlow)
                {
                    await _navigationService.Navigate<DependantFamilyCoverViewModel, Models.Person>(_person);
                }
                else
                {
                    await _navigationService.Navigate<DependantTransferCoverViewModel, Models.Person>(_person);
                }
            }
        }

        #endregion
    }
}
