/*
 * Collects a student declaration for a dependant and submits it. The declaration holds an
 * institution name, an optional year when study concludes, an optional study period and one or two
 * acceptance checkboxes. Prepare stores the person, and Initialize builds the heading and
 * preselects the first study period when periods are captured. The submit command validates every
 * field, maps the chosen period label back to its settings key, parses the years and sends the
 * declaration through DataCall. Success opens the success screen and failure sets a general error
 * text. Flags in GlobalSettings.DependantManagementSettings decide which inputs are captured and
 * checked. Editing the institution name or conclusion year clears that field's error, so errors
 * come back only on the next submit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class StudentDeclarationViewModel : BaseViewModel<Models.Person>
    {
        #region Constructors

        private readonly MvvmCross.Navigation.IMvxNavigationService _navigationService;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="bvmConstructor">The basic view constructor model.</param>
        public StudentDeclarationViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        #endregion

        #region Properties passed via Prepare

        private Models.Person _person;

        #endregion

        /// <summary>
        /// An Unknown platform gets the people-covered title, and the declaration name then appears
        /// only through Subtitle.
        /// </summary>
        public override string Title
            => DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown
                ? Resources.PeopleCovered
                : Resources.StudentDeclaration;

        public override string Subtitle
            => Resources.StudentDeclaration;
        
        public override string ScreenName => "dependant_student_declaration";

        public override string BackButtonText => Resources.Back;

        public override string NextButtonText => Resources.SubmitDeclaration;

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

        public string StudentName
            => _person?.FullName;

        private string institutionName;

        public string InstitutionName
        {
            get => this.institutionName;
            set
            {
                if (string.Equals(this.institutionName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.institutionName = value;
                // OnInstitutionNameChanged runs before the change notification, so any error from
                // the last submit is removed as soon as the user edits.
                OnInstitutionNameChanged();
                RaisePropertyChanged(() => InstitutionName);
            }
        }

        private string institutionNameErrorText;

        public string InstitutionNameErrorText
        {
            get => this.institutionNameErrorText;
            set
            {
                if (string.Equals(this.institutionNameErrorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.institutionNameErrorText = value;
                RaisePropertyChanged(() => InstitutionNameErrorText);
            }
        }

        /// <summary>
        /// The declaration year comes from the person, or from the current local year when the
        /// person or their declaration year is null. It is formatted with the invariant culture, so
        /// submit and ValidateYearConcludes can parse it back into the same int.
        /// </summary>
        public string Year
            => (_person?.StudentDeclarationYear ?? System.DateTime.Now.Year).ToString(System.Globalization.CultureInfo.InvariantCulture);

        private string yearConcludes;

        public string YearConcludes
        {
            get => this.yearConcludes;
            set
            {
                if (string.Equals(this.yearConcludes, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.yearConcludes = value;
                OnYearConcludesChanged();
                RaisePropertyChanged(() => YearConcludes);
            }
        }

        private string yearConcludesErrorText;

        public string YearConcludesErrorText
        {
            get => this.yearConcludesErrorText;
            set
            {
                if (string.Equals(this.yearConcludesErrorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.yearConcludesErrorText = value;
                RaisePropertyChanged(() => YearConcludesErrorText);
            }
        }

        private string month;

        public string Month
        {
            get => this.month;
            set
            {
                if (string.Equals(this.month, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.month = value;
                RaisePropertyChanged(() => Month);
            }
        }

        private string monthErrorText;

        public string MonthErrorText
        {
            get => this.monthErrorText;
            set
            {
                if (string.Equals(this.monthErrorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.monthErrorText = value;
                RaisePropertyChanged(() => MonthErrorText);
            }
        }

        private bool hasAccepted;

        public bool HasAccepted
        {
            get => this.hasAccepted;
            set
            {
                if (this.hasAccepted == value)
                {
                    return;
                }

                this.hasAccepted = value;
                RaisePropertyChanged(() => HasAccepted);
            }
        }

        private string hasAcceptedErrorText;

        public string HasAcceptedErrorText
        {
            get => this.hasAcceptedErrorText;
            private set
            {
                if (string.Equals(this.hasAcceptedErrorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.hasAcceptedErrorText = value;
                RaisePropertyChanged(() => HasAcceptedErrorText);
            }
        }

        /// <summary>
        /// These three flags read the dependant settings on every access. They decide which extra
        /// inputs are captured and which checks IsValid and submit apply.
        /// </summary>
        public bool ShowFullTimeDeclaration => GlobalSettings.DependantManagementSettings.EnsureFullTimeStudent;

        public bool CaptureYearOfStudyConcludes => GlobalSettings.DependantManagementSettings.CaptureYearOfStudyConcludes;

        public bool CaptureStudentStudyPeriod => GlobalSettings.DependantManagementSettings.CaptureStudentStudyPeriod;

        private string selectedStudyPeriod;

        public IList<string> StudyPeriodsList
        {
            // ReSharper disable once ExceptionNotDocumentedOptional
            get
            {
                // Returns null when study periods are not captured or when no period dictionary is
                // configured. Otherwise it returns the display values in the dictionary's
                // enumeration order.
                if (!GlobalSettings.DependantManagementSettings.CaptureStudentStudyPeriod)
                {
                    return null;
                }

                IDictionary<string, string> studyPeriods = GlobalSettings.DependantManagementSettings.StudyPeriods;

                return studyPeriods?.Select(s => s.Value).ToList();
            }
        }

        public string SelectedStudyPeriod
        {
            get => selectedStudyPeriod;
            set
            {
                if (string.Equals(selectedStudyPeriod, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                selectedStudyPeriod = value;
                RaisePropertyChanged(() => SelectedStudyPeriod);
            }
        }

        private bool hasAcceptedStudentFullTime;

        public bool HasAcceptedStudentFullTime
        {
            get => this.hasAcceptedStudentFullTime;
            set
            {
                if (this.hasAcceptedStudentFullTime == value)
                {
                    return;
                }

                this.hasAcceptedStudentFullTime = value;
                RaisePropertyChanged(() => HasAcceptedStudentFullTime);
            }
        }

        private string hasAcceptedStudentFullTimeErrorText;

        public string HasAcceptedStudentFullTimeErrorText
        {
            get => this.hasAcceptedStudentFullTimeErrorText;
            private set
            {
                if (string.Equals(this.hasAcceptedStudentFullTimeErrorText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.hasAcceptedStudentFullTimeErrorText = value;
                RaisePropertyChanged(() => HasAcceptedStudentFullTimeErrorText);
            }
        }

        public MvvmCross.Commands.IMvxAsyncCommand SubmitCommand => new MvvmCross.Commands.MvxAsyncCommand(submit);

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
            Heading = string.Format(Resources.StudentDeclarationHeading, _person.GivenName);
            Description = Resources.StudentDeclarationDescription;
            // The first listed period is preselected only when none is chosen yet, so a value
            // already set is kept. With a null or empty list the selection stays null.
            if (GlobalSettings.DependantManagementSettings.CaptureStudentStudyPeriod && string.IsNullOrWhiteSpace(SelectedStudyPeriod))
            {
                IList<string> studyPeriodsList = StudyPeriodsList;
                SelectedStudyPeriod = studyPeriodsList?.FirstOrDefault();
            }
        }

        #endregion

        #region Commands

        private async Task submit()
        {
            // Nothing is sent when any check fails. The per-field error texts set by IsValid are
            // all the user sees.
            if (IsValid())
            {
                string studyPeriod = null;

                if (CaptureStudentStudyPeriod)
                {
                    IDictionary<string, string> studyPeriods = GlobalSettings.DependantManagementSettings.StudyPeriods;
                    // The label shown to the user is mapped back to its dictionary key by matching
                    // the value. If no value matches, FirstOrDefault yields a default pair and the
                    // key sent is null.
                    studyPeriod = studyPeriods?.FirstOrDefault(p => p.Value == SelectedStudyPeriod).Key;
                }

                int? concludesYear = null;

                // The conclusion year is sent only when the setting is on and the text parses.
                // When the setting is on, IsValid has already limited it to the allowed range.
                if (CaptureYearOfStudyConcludes && int.TryParse(YearConcludes, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var year))
                {
                    concludesYear = year;
                }

                // Year is the invariant string of an int, so this parse succeeds for every value
                // Year can produce.
                if (int.TryParse(Year, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int studentYear))
                {
                    await DataCall(ct => DataService.SubmitStudentDeclaration(_person.PersonId, new Models.StudentDeclaration
                    {
                        Institution = InstitutionName,
                        Year = studentYear,
                        ConcludesYear = concludesYear,
                        StudyPeriod = studyPeriod
                    }, ct), OnSuccess, OnError);
                }
            }
        }

        private async Task OnSuccess()
        {
            await _navigationService.Navigate<StudentDeclarationSuccessViewModel, Models.Person>(_person);
        }

        private async Task OnError(System.Exception e)
        {
            // Every failure sets the shared ErrorText to one general message. The exception itself
            // is not inspected.
            ErrorText = Resources.StudentDeclarationIssue;
        }

        /// <summary>
        /// All validators run before their results are combined, with no short-circuit, so every
        /// failing field shows its error at once.
        /// </summary>
        private bool IsValid()
        {
            var isInstitutionValid = ValidateInstitutionName();
            var isYearConcludesValid = !CaptureYearOfStudyConcludes || ValidateYearConcludes();
            var isAcceptedValid = ValidateAccept();
            return isInstitutionValid && isYearConcludesValid && isAcceptedValid;
        }

        private bool ValidateInstitutionName()
        {
            if (string.IsNullOrWhiteSpace(InstitutionName))
            {
                InstitutionNameErrorText = Resources.YouMustEnterASchoolInstitutionName;
            }
            else
            {
                InstitutionNameErrorText = string.Empty;

            }
            // Validity is read back from the error text, so an empty name or one made only of
            // whitespace fails.
            return string.IsNullOrWhiteSpace(InstitutionNameErrorText);
        }

        private bool ValidateYearConcludes()
        {
            // The conclusion year must be a whole number from the start year to ten years after
            // it. With start year Y, both Y and Y+10 pass, while Y-1 and Y+11 fail. If Year did
            // not parse, the previous error text is left as it was and decides the result.
            if (int.TryParse(Year, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int startYear))
            {
                if (string.IsNullOrWhiteSpace(YearConcludes) || !int.TryParse(YearConcludes, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int endYear) || endYear < startYear || endYear > startYear + 10)
                {
                    YearConcludesErrorText = Resources.YouMustEnterAValidYear;
                }
                else
                {
                    YearConcludesErrorText = string.Empty;
                }
            }
            return string.IsNullOrWhiteSpace(YearConcludesErrorText);
        }
        
        private bool ValidateAccept()
        {
            // The main declaration must always be accepted. The full-time checkbox is checked only
            // when ShowFullTimeDeclaration is on. When that setting is off, the full-time error
            // text keeps its last value and still counts toward the result.
            HasAcceptedErrorText = HasAccepted ? string.Empty : Resources.YouMustDeclareTheAboveIsCorrect;

            if (ShowFullTimeDeclaration)
            {
                HasAcceptedStudentFullTimeErrorText = HasAcceptedStudentFullTime ? string.Empty : Resources.OnlyThoseStudyingFullTimeCanBeCoveredUnderThisPolicy;
            }
            return string.IsNullOrWhiteSpace(HasAcceptedErrorText) && string.IsNullOrWhiteSpace(HasAcceptedStudentFullTimeErrorText);
        }

        private void OnInstitutionNameChanged()
        {
            // Only an error that is showing is cleared. Typing never raises a new message;
            // messages appear only when submit runs validation.
            if (!string.IsNullOrEmpty(InstitutionNameErrorText))
            {
                InstitutionNameErrorText = string.Empty;
            }
        }

        private void OnYearConcludesChanged()
        {
            if (!string.IsNullOrEmpty(YearConcludesErrorText))
            {
                YearConcludesErrorText = string.Empty;
            }
        }

        #endregion
    }
}
