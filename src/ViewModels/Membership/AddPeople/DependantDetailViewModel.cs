/*
 * Runs the dependant step of the add-people flow. Prepare binds the screen to a shared helper and
 * picks or creates the person entry keyed by a UUID. Initialize then loads titles and child
 * relationships and attaches them to that person. Next validates every required field, adds the
 * person to the helper's list or updates the listed entry, and navigates onward with the helper
 * and the UUID, so later screens edit the same entry. Prepare must run before Initialize and Next,
 * since both read NewPerson and the list it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    /// <summary>
    /// Collects a dependant's details. The navigation parameter carries the shared helper and,
    /// when an existing entry is reopened, that entry's UUID; a null UUID starts a new dependant.
    /// </summary>
    public class DependantDetailViewModel : BaseViewModel<(AddPeopleHelper addPeopleHelper, string viewModelUUID)>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set in Prepare from the helper's ListOfPerson; Next adds entries to it and finds them by
        /// ViewModelUUID.
        /// </summary>
        private IList<AddMembershipPeoplePerson> ListOfPerson;
        private AddPeopleHelper AddPeopleHelper;
        private AddMembershipPeoplePerson _newPerson;
        /// <summary>
        /// Each new screen instance starts with a fresh GUID, and Prepare replaces it only when a
        /// UUID is passed in.
        /// </summary>
        private string UUID = Guid.NewGuid().ToString();
        /// <summary>
        /// Filled by LoadData; Relationships keeps only child relationships.
        /// </summary>
        private IList<Title> Titles;
        private IList<Relationship> Relationships;

        public DependantDetailViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.AddPeople;
        public override string Subtitle => Resources.TellUsMoreAboutThisPerson;
        public override bool CanAccess => false;

        /// <summary>
        /// A new command is built on every read of the property.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);

        public AddMembershipPeoplePerson NewPerson
        {
            get => _newPerson;
            set
            {
                // The static object.Equals treats two nulls, or two equal objects, as unchanged
                // and raises no notification.
                if (Equals(_newPerson, value)) return;
                _newPerson = value;
                RaisePropertyChanged(() => NewPerson);
            }
        }

        private string _relationShipErrorMessage;
        public string RelationShipErrorMessage
        {
            get => _relationShipErrorMessage;
            set
            {
                // Ordinal comparison suppresses the notification when the text is unchanged. Null
                // and empty count as different, so Validate turning a null message into an empty
                // one raises one notification. The other message setters below work the same way.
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

        /// <summary>
        /// A supplied UUID edits that entry (First() throws if it is absent); otherwise this
        /// screen's own entry is reused after an earlier Next, or a blank dependant is built.
        /// </summary>
        public override void Prepare((AddPeopleHelper addPeopleHelper, string viewModelUUID) parameter)
        {
            AddPeopleHelper = parameter.addPeopleHelper;
            ListOfPerson = AddPeopleHelper.ListOfPerson;
            // A null UUID keeps the GUID made when this instance was created.
            if (parameter.viewModelUUID != null)
            {
                UUID = parameter.viewModelUUID;
            }

            // Example: a new screen with a null UUID and no entry carrying its GUID gets a new
            // dependant built from the helper's AddPersonRules. Once Next has added that person
            // and the screen is prepared again, Any finds the GUID and the listed entry is reused.
            NewPerson = parameter.viewModelUUID != null || ListOfPerson.Any(l => l.ViewModelUUID == UUID)
                ? ListOfPerson.Where(l => l.ViewModelUUID == UUID).First()
                : new AddMembershipPeoplePerson(AddPeopleType.Dependant, AddPeopleHelper.AddPersonRules);
        }

        /// <summary>
        /// Titles and Relationships are null until LoadData finishes, so the lists are attached to
        /// the person after it.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // LoadData runs under DataCall, and it also wraps each of its own requests in
            // DataCall.
            await DataCall(LoadData);

            // The selectable names are built in the same order as the list stored in AllTitles, so
            // a position in one matches the same position in the other. The relationships below
            // follow the same pattern.
            NewPerson.SelectableTitles = Titles.Select(i => new SelectableItem { Name = i.Description }).ToList<ISelectableItem>();
            NewPerson.AllTitles = Titles;
            NewPerson.SelectableRelationships = Relationships.Select(i => new SelectableItem { Name = i.Description }).ToList<ISelectableItem>();
            NewPerson.AllRelationships = Relationships;
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            Titles = await DataCall(ct => DataService.GetTitles(ct));
            var allRelationships = await DataCall(ct => DataService.GetRelationships(ct));
            // Only child relationships are offered for a dependant.
            Relationships = allRelationships.Where(r => r.RelationshipType == RelationshipType.Child).ToList();
        }

        /// <summary>
        /// Validates, records the person in the shared list, then moves on in the Medicare screen's
        /// order: Medicare details, else student declaration, else previous fund, else the summary.
        /// </summary>
        private async Task Next()
        {
            // A failed check keeps the screen in place, showing the messages that Validate has
            // just set.
            if (Validate() is false) return;

            // NewPerson is normally the listed instance itself when it is already there.
            if (ListOfPerson.Any(l => l.ViewModelUUID == UUID))
            {
                // Only the given name is copied across. The other fields reach the list because,
                // on the Prepare paths, the listed entry and NewPerson are one object.
                ListOfPerson.Where(l => l.ViewModelUUID == UUID).First().GivenName = NewPerson.GivenName;
            }
            else
            {
                // The UUID is stamped before the person is added, so later lookups by this screen,
                // or by the next screens that receive the UUID, find this entry.
                NewPerson.ViewModelUUID = UUID;
                ListOfPerson.Add(NewPerson);
            }

            if (NewPerson.HaveMedicare)
            {
                // Passing the UUID lets the Medicare screen edit this same list entry.
                await _navigationService.Navigate<MedicareDetailsViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, UUID));
            }
            else if (NewPerson.IsStudent)
            {
                await _navigationService.Navigate<StudentDeclarationViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, UUID));
            }
            else if (NewPerson.TransferringHealthFund)
            {
                await _navigationService.Navigate<PreviousHealthFundDetailsViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, UUID));
            }
            else
            {
                // The summary receives only the helper, without the UUID.
                await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
            }
        }

        private async Task ExitTapped()
        {
            // Closing does not remove an entry that an earlier Next has already added to the
            // shared list.
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Every field is checked so all messages show together; each passing field has its
        /// message cleared.
        /// </summary>
        private bool Validate()
        {
            // IsNullOrEmpty lets whitespace-only text through, so a field holding a single space
            // passes.
            RelationShipErrorMessage = string.IsNullOrEmpty(NewPerson.RelationshipTypeText) ? Resources.Required : string.Empty;
            GenderErrorMessage = string.IsNullOrEmpty(NewPerson.GenderText) ? Resources.Required : string.Empty;
            TitleErrorMessage = string.IsNullOrEmpty(NewPerson.TitleText) ? Resources.Required : string.Empty;
            FirstNameErrorMessage = string.IsNullOrEmpty(NewPerson.GivenName) ? Resources.Required : string.Empty;
            SureNameErrorMessage = string.IsNullOrEmpty(NewPerson.Surname) ? Resources.Required : string.Empty;
            // The birth date is checked only for presence, not for any range.
            DOBErrorMessage = NewPerson.BirthDate is null ? Resources.Required : string.Empty;

            // True only when all six messages are empty. For example, a missing surname alone
            // makes this false, while the other five messages are cleared.
            return new[] { RelationShipErrorMessage, GenderErrorMessage, TitleErrorMessage, FirstNameErrorMessage, SureNameErrorMessage, DOBErrorMessage }
                .All(string.IsNullOrEmpty);
        }
    }
}
