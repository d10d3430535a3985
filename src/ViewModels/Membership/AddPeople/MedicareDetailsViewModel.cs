/*
 * Collects and checks the Medicare card details for one person already in a shared add-people
 * list, then routes the flow onward. Prepare finds that person by UUID in the helper's list and
 * edits the same object in place, so anything entered here travels with the helper to later
 * screens. Next runs Validate, which fills one bindable error message per field, and only moves on
 * when every check passes. The next screen depends on the person's flags: a student declaration,
 * previous health fund details, or the summary of the new person.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    /// <summary>
    /// The navigation parameter carries the shared AddPeopleHelper and the UUID of the person whose
    /// card is being entered.
    /// </summary>
    public class MedicareDetailsViewModel : BaseViewModel<(AddPeopleHelper AddPeopleHelper, string PersonUUID)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Set once in Prepare from the person's given name and returned by Subtitle.
        /// </summary>
        private string DynamicSubTitle;

        private AddMembershipPeoplePerson newPerson;

        private IList<AddMembershipPeoplePerson> ListOfPerson;

        private AddPeopleHelper AddPeopleHelper;

        /// <summary>
        /// UUID of the person being edited, passed unchanged to the student declaration and
        /// previous fund screens.
        /// </summary>
        private string ViewModelUUID;

        public MedicareDetailsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.AddPeople;

        public override string Subtitle => DynamicSubTitle;

        public override bool CanAccess => false;

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public AddMembershipPeoplePerson NewPerson
        {
            get => newPerson;
            set
            {
                if (Equals(newPerson, value)) return;
                newPerson = value;
                RaisePropertyChanged(() => NewPerson);
            }
        }

        private string medicareCardNumberErrorMessage;
        public string MedicareCardNumberErrorMessage
        {
            get => medicareCardNumberErrorMessage;
            set
            {
                if (string.Equals(medicareCardNumberErrorMessage, value, StringComparison.Ordinal)) return;
                medicareCardNumberErrorMessage = value;
                RaisePropertyChanged(() => MedicareCardNumberErrorMessage);
            }
        }


        private string medicarePersonNumberErrorMessage;
        public string MedicarePersonNumberErrorMessage
        {
            get => medicarePersonNumberErrorMessage;
            set
            {
                if (string.Equals(medicarePersonNumberErrorMessage, value, StringComparison.Ordinal)) return;
                medicarePersonNumberErrorMessage = value;
                RaisePropertyChanged(() => MedicarePersonNumberErrorMessage);
            }
        }

        private string expiredDateErrorMessage;
        public string ExpiredDateErrorMessage
        {
            get => expiredDateErrorMessage;
            set
            {
                if (string.Equals(expiredDateErrorMessage, value, StringComparison.Ordinal)) return;
                expiredDateErrorMessage = value;
                RaisePropertyChanged(() => ExpiredDateErrorMessage);
            }
        }

        private string cardColorErrorMessage;
        public string CardColorErrorMessage
        {
            get => cardColorErrorMessage;
            set
            {
                if (string.Equals(cardColorErrorMessage, value, StringComparison.Ordinal)) return;
                cardColorErrorMessage = value;
                RaisePropertyChanged(() => CardColorErrorMessage);
            }
        }

        private string nameErrorMessage;
        public string NameErrorMessage
        {
            get => nameErrorMessage;
            set
            {
                if (string.Equals(nameErrorMessage, value, StringComparison.Ordinal)) return;
                nameErrorMessage = value;
                RaisePropertyChanged(() => NameErrorMessage);
            }
        }

        public override void Prepare((AddPeopleHelper AddPeopleHelper, string PersonUUID) parameter)
        {
            AddPeopleHelper = parameter.AddPeopleHelper;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            ViewModelUUID = parameter.PersonUUID;
            // First throws InvalidOperationException when no person in the list carries this UUID,
            // so the caller must pass the UUID of a person already added to the list.
            NewPerson = ListOfPerson.Where(lp => lp.ViewModelUUID == ViewModelUUID).First();

            DynamicSubTitle = NewPerson.GivenName + "'s Medicare details";
            // This runs on every Prepare, so each visit to this screen resets the card member name
            // to the person's full name and overwrites any earlier edit.
            NewPerson.MedicareCardMemberName = NewPerson.GetFullName();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Nothing is navigated when validation fails; the error properties set by Validate are
        /// what the user sees.
        /// </summary>
        async Task Next()
        {
            if (Validate() is false) return;
            // The student check comes first, so a student who is also transferring health funds
            // goes to the student declaration rather than to the previous fund screen.
            if (NewPerson.IsStudent)
            {
                await _navigationService.Navigate<StudentDeclarationViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, ViewModelUUID));
            }
            else if (NewPerson.TransferringHealthFund is true)
            {
                await _navigationService.Navigate<PreviousHealthFundDetailsViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, ViewModelUUID));
            }
            else
            {
                await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
            }
        }

        /// <summary>
        /// Every check runs even after an earlier one fails, so each field's error message is
        /// refreshed in a single pass and the result is the AND of all checks.
        /// </summary>
        bool Validate()
        {
            var isValid = true;
            string number = NewPerson.MedicareCardNumber;

            // The three messages set only on failure are cleared first, so errors from an earlier
            // attempt do not stay on screen once those fields become valid.
            MedicareCardNumberErrorMessage = string.Empty;
            MedicarePersonNumberErrorMessage = string.Empty;
            ExpiredDateErrorMessage = string.Empty;

            MedicareDetailValidator medicareDetailValidator = new MedicareDetailValidator();

            if (string.IsNullOrWhiteSpace(number))
            {
                isValid = false;
                MedicareCardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
            }
            else
            {
                // Spaces are stripped before checking, so "2123 45670 1" becomes "2123456701",
                // which has the 10 characters needed to pass the length test.
                var medicareNumber = number.Replace(" ", "");
                // The text must have exactly 10 characters after spaces are removed, and every one
                // must satisfy char.IsNumber.
                if (medicareNumber.Length != 10 || medicareNumber.All(c => char.IsNumber(c)) is false)
                {
                    isValid = false;
                    MedicareCardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
                else if (medicareDetailValidator.ValidateMedicareNumber(medicareNumber) is false)
                {
                    // Reached only when the shape check passes; this branch adds the validator's
                    // own rule and shows the same message as a shape failure.
                    isValid = false;
                    MedicareCardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
            }

            if (string.IsNullOrWhiteSpace(NewPerson.MedicareCardReferenceNumber))
            {
                isValid = false;
                MedicarePersonNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
            }
            else
            {
                // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 3"
                // passes. "0", "10" and "-2" fall outside 1 to 9 and fail.
                if ((int.TryParse(NewPerson.MedicareCardReferenceNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out int refNumber) is false) ||
                        refNumber < 1 ||
                        refNumber > 9)
                {
                    isValid = false;
                    MedicarePersonNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
                }
            }

            // The validator returns the error text itself, and a blank result means the date is
            // acceptable; any other text is shown as it is.
            var expiryError = medicareDetailValidator.ValidateExpiryDate(NewPerson.MedicareExpiryDate);
            if (string.IsNullOrWhiteSpace(expiryError) is false)
            {
                ExpiredDateErrorMessage = expiryError;
                isValid = false;
            }
            // Card colour and member name set or clear their message in each branch, so they were
            // not part of the clearing above.
            if (string.IsNullOrEmpty(NewPerson.MedicareCardColor))
            {
                isValid = false;
                CardColorErrorMessage = Resources.Required;
            }
            else
            {
                CardColorErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.MedicareCardMemberName))
            {
                isValid = false;
                NameErrorMessage = Resources.Required;
            }
            else
            {
                NameErrorMessage = string.Empty;
            }

            return isValid;
        }
    }
}
