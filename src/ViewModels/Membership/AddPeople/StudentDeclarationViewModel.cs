/*
 * Final declaration step for a student who is already in the shared person list. Prepare finds
 * that person by the passed id. Next requires the declaration to be accepted and the name,
 * institution and year to be filled, then opens the summary screen with the shared helper. Prepare
 * must run before NextCommand, since Next and Validate read NewPerson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    /// <summary>
    /// Unlike the spouse screen, this screen never creates a person: the id in the parameter must
    /// name an entry already in the helper's list.
    /// </summary>
    public class StudentDeclarationViewModel : BaseViewModel<(AddPeopleHelper addPeopleHelper, string viewModelUUID)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private IList<AddMembershipPeoplePerson> ListOfPerson;
        private AddPeopleHelper AddPeopleHelper;
        private string ViewModelUUID;

        public override string Title => Resources.AddPeople;

        public override string Subtitle => Resources.StudentDeclaration;

        public override bool CanAccess => false;

        public IMvxAsyncCommand NextCommand => new MvvmCross.Commands.MvxAsyncCommand(Next);


        private bool _hasAcceptedTerm;
        public bool HasAcceptedTerm
        {
            get => _hasAcceptedTerm;
            set
            {
                if (_hasAcceptedTerm == value)
                    return;

                _hasAcceptedTerm = value;
                RaisePropertyChanged(() => HasAcceptedTerm);
            }
        }

        private AddMembershipPeoplePerson _newPerson;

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

        public StudentDeclarationViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override void Prepare((AddPeopleHelper addPeopleHelper, string viewModelUUID) parameter)
        {
            AddPeopleHelper = parameter.addPeopleHelper;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            ViewModelUUID = parameter.viewModelUUID;

            // First throws InvalidOperationException when no entry matches, including a null id
            // when no entry has a null id.
            NewPerson = ListOfPerson.Where(lp => lp.ViewModelUUID == ViewModelUUID).First();
        }

        private async Task Next()
        {

            // The && short-circuits, so with the declaration unaccepted Validate is not run, no
            // error messages change and the tap does nothing.
            if (HasAcceptedTerm && Validate())
            {
                await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
            }
        }


        /// <summary>
        /// All three checks run regardless of earlier failures so every error message is refreshed.
        /// Each is set to Resources.Required when blank and cleared otherwise.
        /// </summary>
        private bool Validate()
        {
            var isValid = true;

            if (string.IsNullOrEmpty(NewPerson.GivenName))
            {
                isValid = false;
                NameErrorMessage = Resources.Required;
            }
            else
            {
                NameErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.StudentDeclarationInstitution))
            {
                isValid = false;
                SchoolErrorMessage = Resources.Required;
            }
            else
            {
                SchoolErrorMessage = string.Empty;
            }

            if (string.IsNullOrEmpty(NewPerson.StudentYearText))
            {
                isValid = false;
                YearErrorMessage = Resources.Required;
            }
            else
            {
                YearErrorMessage = string.Empty;
            }

            return isValid;
        }


        /// <summary>
        /// Empty means no error. The setters here and below raise PropertyChanged only when the
        /// text changes under ordinal comparison.
        /// </summary>
        private string _nameErrorMessage;
        public string NameErrorMessage
        {
            get => _nameErrorMessage;
            set
            {
                if (string.Equals(_nameErrorMessage, value, StringComparison.Ordinal)) return;
                _nameErrorMessage = value;
                RaisePropertyChanged(() => NameErrorMessage);
            }
        }


        private string _schoolErrorMessage;
        public string SchoolErrorMessage
        {
            get => _schoolErrorMessage;
            set
            {
                if (string.Equals(_schoolErrorMessage, value, StringComparison.Ordinal)) return;
                _schoolErrorMessage = value;
                RaisePropertyChanged(() => SchoolErrorMessage);
            }
        }


        private string _yearErrorMessage;
        public string YearErrorMessage
        {
            get => _yearErrorMessage;
            set
            {
                if (string.Equals(_yearErrorMessage, value, StringComparison.Ordinal)) return;
                _yearErrorMessage = value;
                RaisePropertyChanged(() => YearErrorMessage);
            }
        }
    }
}
