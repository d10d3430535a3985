/*
 * Collects the details of a spouse or partner being added to a membership, records that person in
 * the list shared through AddPeopleHelper, and routes to the next step. Prepare must run first: it
 * binds the helper and picks the person to edit, which is either the listed entry matching the
 * passed id or a new SpouseOrPartner person. Initialize then loads titles and partner-type
 * relationships and attaches them to that person as pick-list options. NextCommand runs Validate,
 * which sets one error message per field. On success it stores the person under UUID and moves to
 * the Medicare, previous-fund or summary screen, passing the helper and UUID along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    /// <summary>
    /// The navigation parameter pairs the shared helper with the id of a person already in its
    /// list, or null to start a new person.
    /// </summary>
    public class SpousePartnerViewModel : BaseViewModel<(AddPeopleHelper addPeopleHelper, string viewModelUUID)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private string _relationship;
        private string _titleInitial;
        /// <summary>
        /// Taken from the helper in Prepare; Next looks up and appends people here by
        /// ViewModelUUID.
        /// </summary>
        private IList<AddMembershipPeoplePerson> ListOfPerson;
        private AddPeopleHelper AddPeopleHelper;
        private AddMembershipPeoplePerson _newPerson;
        /// <summary>
        /// Key that ties this screen's person to its entry in ListOfPerson and is handed to the
        /// following screens. It starts as a fresh GUID and is replaced in Prepare when an existing
        /// person's id is passed.
        /// </summary>
        private string UUID = Guid.NewGuid().ToString();
        private IList<Title> Titles;
        private IList<Relationship> Relationships;

        public override string Title => Resources.AddPeople;
        public override string Subtitle => Resources.TellUsMoreAboutThisPerson;
        public override bool CanAccess => false;

        public IMvxAsyncCommand NextCommand => new MvvmCross.Commands.MvxAsyncCommand(Next);

        public IMvxAsyncCommand ExitCommand => new MvvmCross.Commands.MvxAsyncCommand(ExitTapped);

        public string Relationship
        {
            get => _relationship;
            set
            {
                if (string.Equals(_relationship, value, StringComparison.Ordinal)) return;
                _relationship = value;
                RaisePropertyChanged(() => Relationship);
            }
        }

        public string TitleInital
        {
            get => _titleInitial;
            set
            {
                if (string.Equals(_titleInitial, value, StringComparison.Ordinal)) return;
                _titleInitial = value;
                RaisePropertyChanged(() => TitleInital);
            }
        }

        public AddMembershipPeoplePerson NewPerson
        {
            get => _newPerson;
            set
            {
                if (Equals(_newPerson, value)) return;
                _newPerson = value;
                RaisePropertyChanged(() => NewPerson);
            }
        }
        /// <summary>
        /// True only when the helper's rules carry a non-blank hospital set code. The
        /// null-conditional chain yields false instead of throwing when the helper or its rules are
        /// missing, for example before Prepare.
        /// </summary>
        public bool HasHospitalCover => !string.IsNullOrWhiteSpace(AddPeopleHelper?.AddPersonRules?.HospitalSetCode);
        private bool _showRebateField;
        public bool ShowRebateField
        {
            get => _showRebateField;
            set
            {
                if (_showRebateField == value) return;
                _showRebateField = value;
                RaisePropertyChanged(() => ShowRebateField);
            }
        }

        public SpousePartnerViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Chooses which person this screen edits, and must run before Initialize and Next because
        /// both dereference NewPerson and ListOfPerson.
        /// </summary>
        public override void Prepare((AddPeopleHelper addPeopleHelper, string viewModelUUID) parameter)
        {
            AddPeopleHelper = parameter.addPeopleHelper;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            if (parameter.viewModelUUID != null)
            {
                UUID = parameter.viewModelUUID;
                // First throws InvalidOperationException if no entry has this id, so a passed id
                // must already be in the helper's list.
                NewPerson = ListOfPerson.Where(l => l.ViewModelUUID == UUID).First();
            }
            else
            {
                // With no id passed, UUID still holds this instance's own GUID, so a match reuses
                // the person already stored under it instead of creating a second one.
                if (ListOfPerson.Any(l => l.ViewModelUUID == UUID))
                {
                    NewPerson = ListOfPerson.Where(l => l.ViewModelUUID == UUID).First();
                }
                else
                {
                    NewPerson =
                       new AddMembershipPeoplePerson(AddPeopleType.SpouseOrPartner, AddPeopleHelper.AddPersonRules);
                }
            }
        }
        /// <summary>
        /// Must follow Prepare because it writes into NewPerson. The pick lists carry only each
        /// item's Description text, while AllTitles and AllRelationships keep the full objects.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await DataCall(LoadData);

            NewPerson.SelectableTitles =
                Titles.Select(i => new SelectableItem()
                {
                    Name = i.Description
                }).ToList<ISelectableItem>();
            NewPerson.AllTitles = Titles;

            NewPerson.SelectableRelationships =
                Relationships.Select(i => new SelectableItem()
                {
                    Name = i.Description
                }).ToList<ISelectableItem>();
            NewPerson.AllRelationships = Relationships;
        }

        private async Task LoadData(System.Threading.CancellationToken cancellationToken)
        {
            Titles = await DataCall(ct => DataService.GetTitles(ct));
            var allRelationships = await DataCall(ct => DataService.GetRelationships(ct));
            // Only relationships whose type is Partner are offered on this screen.
            Relationships = allRelationships.Where(r => r.RelationshipType == RelationshipType.Partner).ToList();
        }

        /// <summary>
        /// Stops on the first failed validation without touching the list or navigating; otherwise
        /// it saves the person and chooses the next screen from the person's flags.
        /// </summary>
        private async Task Next()
        {
            if (!await Validate())
            {
                return;
            }

            //add NewPerson to list of person
            if (ListOfPerson.Any(l => l.ViewModelUUID == UUID))
            {
                // For an entry that is already listed, only GivenName is copied onto the stored
                // entry here.
                ListOfPerson.Where(l => l.ViewModelUUID == UUID).First().GivenName = NewPerson.GivenName;
            }
            else
            {
                // Stamping the id before adding is what lets later screens find this person by
                // UUID.
                NewPerson.ViewModelUUID = UUID;
                ListOfPerson.Add(NewPerson);
            }
            // Medicare takes precedence over a health fund transfer. When neither is set the flow
            // goes straight to the summary, which receives only the helper and no id.
            if (NewPerson.HaveMedicare)
            {
                await _navigationService.Navigate<MedicareDetailsViewModel, (AddPeopleHelper addPeopleHelper, string viewModelUUID)>((AddPeopleHelper, UUID));
            }
            else
            {
                if (NewPerson.TransferringHealthFund)
                {
                    await _navigationService.Navigate<PreviousHealthFundDetailsViewModel, (AddPeopleHelper addPeopleHelper, string viewModelUUID)>((AddPeopleHelper, UUID));
                }
                else
                {
                    await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
                }
            }
        }

        private async Task ExitTapped()
        {
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Every check runs even after an earlier one fails, so all field error messages refresh in
        /// one pass. Each required field gets Resources.Required when blank and an empty string
        /// when filled. Email and phone set their own messages, and the phone check makes a service
        /// call.
        /// </summary>
        async Task<bool> Validate()
        {
            var isValid = true;

            if (string.IsNullOrEmpty(NewPerson.RelationshipTypeText))
            {
                isValid = false;
                RelationShipErrorMessage = Resources.Required;
            }
            else
            {
                RelationShipErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.GenderText))
            {
                isValid = false;
                GenderErrorMessage = Resources.Required;
            }
            else
            {
                GenderErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.TitleText))
            {
                isValid = false;
                TitleErrorMessage = Resources.Required;
            }
            else
            {
                TitleErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.GivenName))
            {
                isValid = false;
                FirstNameErrorMessage = Resources.Required;
            }
            else
            {
                FirstNameErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.Surname))
            {
                isValid = false;
                SureNameErrorMessage = Resources.Required;
            }
            else
            {
                SureNameErrorMessage = string.Empty;
            }

            if (!NewPerson.BirthDate.HasValue)
            {
                isValid = false;
                DOBErrorMessage = Resources.Required;
            }
            else
            {
                DOBErrorMessage = string.Empty;
            }

            if (!NewPerson.EffectiveDate.HasValue)
            {
                isValid = false;
                CoverStartDateErrorMessage = Resources.Required;
            }
            else
            {
                CoverStartDateErrorMessage = string.Empty;
            }

            if (!IsEmailValid())
            {
                isValid = false;
            }

            if (!(await IsPhoneNumberValid()))
            {
                isValid = false;
            }

            return isValid;
        }


        /// <summary>
        /// The mobile number is required. A non-blank number is sent to
        /// DataService.ValidatePhoneNumber and is rejected when IsValidForCountry is false. If that
        /// call throws, the exception is swallowed, the message stays empty and the number counts
        /// as valid. The result is read back from whether PhoneErrorMessage is blank.
        /// </summary>
        async Task<bool> IsPhoneNumberValid()
        {

            PhoneErrorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(NewPerson.MobileNumber))
            {
                PhoneErrorMessage = Resources.PleaseEnterAPhoneNumber;
            }
            else
            {
                try
                {
                    if (!(await DataCall(ct => DataService.ValidatePhoneNumber(new PhoneNumber { Number = NewPerson.MobileNumber }, ct))).IsValidForCountry)
                    {
                        PhoneErrorMessage = Resources.PleaseEnterAValidPhoneNumber;
                    }
                }
                catch
                {
                }
            }
            return string.IsNullOrWhiteSpace(PhoneErrorMessage);
        }

        /// <summary>
        /// The error properties below are bound for display, and an empty string means no error.
        /// Each setter raises PropertyChanged only when the text differs by ordinal comparison.
        /// </summary>
        private string _relationShipErrorMessage;
        public string RelationShipErrorMessage
        {
            get => _relationShipErrorMessage;
            set
            {
                if (string.Equals(_relationShipErrorMessage, value, StringComparison.Ordinal)) return;
                _relationShipErrorMessage = value;
                RaisePropertyChanged(() => RelationShipErrorMessage);
            }
        }

        private string _genderErrorMessage;
        public string GenderErrorMessage
        {
            get => _genderErrorMessage;
            set
            {
                if (string.Equals(_genderErrorMessage, value, StringComparison.Ordinal)) return;
                _genderErrorMessage = value;
                RaisePropertyChanged(() => GenderErrorMessage);
            }
        }

        private string _titleErrorMessage;
        public string TitleErrorMessage
        {
            get => _titleErrorMessage;
            set
            {
                if (string.Equals(_titleErrorMessage, value, StringComparison.Ordinal)) return;
                _titleErrorMessage = value;
                RaisePropertyChanged(() => TitleErrorMessage);
            }
        }

        private string _firstNameErrorMessage;
        public string FirstNameErrorMessage
        {
            get => _firstNameErrorMessage;
            set
            {
                if (string.Equals(_firstNameErrorMessage, value, StringComparison.Ordinal)) return;
                _firstNameErrorMessage = value;
                RaisePropertyChanged(() => FirstNameErrorMessage);
            }
        }

        private string _sureNameErrorMessage;
        public string SureNameErrorMessage
        {
            get => _sureNameErrorMessage;
            set
            {
                if (string.Equals(_sureNameErrorMessage, value, StringComparison.Ordinal)) return;
                _sureNameErrorMessage = value;
                RaisePropertyChanged(() => SureNameErrorMessage);
            }
        }

        private string _dobErrorMessage;
        public string DOBErrorMessage
        {
            get => _dobErrorMessage;
            set
            {
                if (string.Equals(_dobErrorMessage, value, StringComparison.Ordinal)) return;
                _dobErrorMessage = value;
                RaisePropertyChanged(() => DOBErrorMessage);
            }
        }

        private string _coverStartDateErrorMessage;
        public string CoverStartDateErrorMessage
        {
            get => _coverStartDateErrorMessage;
            set
            {
                if (string.Equals(_coverStartDateErrorMessage, value, StringComparison.Ordinal)) return;
                _coverStartDateErrorMessage = value;
                RaisePropertyChanged(() => CoverStartDateErrorMessage);
            }
        }

        /// <summary>
        /// Computed from the current local time on every read. The latest allowed cover start is
        /// exactly two months ahead and includes the time of day.
        /// </summary>
        public DateTime MaxEffectDate
        {
            get
            {
                return DateTime.Now.AddMonths(2);
            }
        }

        private string _emailErrorMessage;
        public string EmailErrorMessage
        {
            get => _emailErrorMessage;
            set
            {
                if (string.Equals(_emailErrorMessage, value, StringComparison.Ordinal)) return;
                _emailErrorMessage = value;
                RaisePropertyChanged(() => EmailErrorMessage);
            }
        }


        /// <summary>
        /// Email is optional: a blank value passes, and only a non-blank value that fails
        /// IsValidEmail sets the error.
        /// </summary>
        bool IsEmailValid()
        {
            EmailErrorMessage = string.Empty;

            if (!string.IsNullOrWhiteSpace(NewPerson.EmailAddress) &&
                !IsValidEmail(NewPerson.EmailAddress))
            {
                EmailErrorMessage = Resources.PleaseEnterAValidEmail;
            }

            return string.IsNullOrWhiteSpace(EmailErrorMessage);
        }

        bool IsValidEmail(string email)
        {
            var regexPattern = @"^([\w.%+\-]+)@([\w\-]+\.[\w\-]+(?:\.[\w\-]+)*)$";
            return System.Text.RegularExpressions.Regex.IsMatch(email, regexPattern, System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds(2));
        }

        private string _phoneErrorMessage;
        public string PhoneErrorMessage
        {
            get => _phoneErrorMessage;
            set
            {
                if (string.Equals(_phoneErrorMessage, value, StringComparison.Ordinal)) return;
                _phoneErrorMessage = value;
                RaisePropertyChanged(() => PhoneErrorMessage);
            }
        }

        /// <summary>
        /// Expects exactly dd/MM/yyyy, such as "05/11/1990"; any other text makes ParseExact throw
        /// FormatException. The rebate field shows only when age is at least 32 and hospital cover
        /// exists. At 31 years 11 months the age is about 31.92 and the field is hidden, while at
        /// 32 years 0 months it is shown.
        /// </summary>
        public void DOBValueChanged(string value)
        {
            var DOB = DateTime.ParseExact(value, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            if (ToAgeDouble(DOB) >= 32 && HasHospitalCover)
            {
                ShowRebateField = true;
            }
            else
            {
                ShowRebateField = false;
            }
        }
        /// <summary>
        /// Returns whole years plus completed months divided by twelve. Born 15 Mar 1990 and checked
        /// on 10 Jan 2024: months 1-3 = -2, less one for the earlier day gives -3, so years 34-1 =
        /// 33 and months 9, giving 33.75.
        /// </summary>
        public double ToAgeDouble(DateTime dob)
        {

            // Uses the local date only, so the result moves on at midnight.
            var today = DateTime.Today;

            var months = today.Month - dob.Month;
            var years = today.Year - dob.Year;

            if (today.Day < dob.Day)
            {
                months--;
            }

            // A negative month count means this year's birthday month has not yet been reached, so
            // one year is borrowed as twelve months.
            if (months < 0)
            {
                years--;
                months += 12;
            }

            return years + (months / 12.0);
        }
    }
}
