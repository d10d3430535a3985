/*
 * Collects the details of a newborn child and adds that child to the shared add-people list, or
 * updates a child already on it. Prepare decides whether the screen edits an existing person
 * (found by UUID) or a new newborn, and Initialize then loads the titles and child relationships
 * the pickers offer. Next validates, stores the person in the list under this screen's UUID, and
 * goes to Medicare details when the child has Medicare, otherwise to the summary. DOBValueChanged,
 * which the view calls, can copy the chosen birth date into the cover start date.
 */
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    public class NewBornDetailViewModel : BaseViewModel<(AddPeopleHelper AddPeopleHelper, string PersonUUID)>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        private IList<AddMembershipPeoplePerson> ListOfPerson;

        private AddPeopleHelper AddPeopleHelper;

        /// <summary>
        /// A fresh GUID per instance, replaced in Prepare when an existing person's UUID is passed
        /// in. It is the key that ties this person's list entry to later screens.
        /// </summary>
        string UUID = Guid.NewGuid().ToString();

        public NewBornDetailViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #region Overrides

        public override string Title => Resources.AddPeople;

        public override string Subtitle => Resources.TellUsMoreAboutThisPerson;

        public override bool CanAccess => false;

        #endregion Overrides

        #region Commands

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);

        #endregion Commands

        #region Variables

        private AddMembershipPeoplePerson newPerson;

        /// <summary>
        /// Earliest birth date offered. It stays at default(DateTime) when the helper has no
        /// AddPersonRules.
        /// </summary>
        private DateTime minDOB;

        private IList<Title> Titles;

        private IList<Relationship> Relationships;

        /// <summary>
        /// Controls whether DOBValueChanged copies the birth date into the effective date. It
        /// starts true only for a person with no birth date.
        /// </summary>
        bool ShouldModifyEffectiveDate;

        #endregion Variables

        #region Getter Setters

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

        public DateTime MinDOB
        {
            get => minDOB;
            set
            {
                if (Equals(minDOB, value)) return;
                minDOB = value;
                RaisePropertyChanged(() => MinDOB);
            }
        }

        private string relationShipErrorMessage;
        public string RelationShipErrorMessage
        {
            get => relationShipErrorMessage;
            set
            {
                if (string.Equals(relationShipErrorMessage, value, StringComparison.Ordinal)) return;
                relationShipErrorMessage = value;
                RaisePropertyChanged(() => RelationShipErrorMessage);
            }
        }

        private string genderErrorMessage;
        public string GenderErrorMessage
        {
            get => genderErrorMessage;
            set
            {
                if (string.Equals(genderErrorMessage, value, StringComparison.Ordinal)) return;
                genderErrorMessage = value;
                RaisePropertyChanged(() => GenderErrorMessage);
            }
        }

        private string titleErrorMessage;
        public string TitleErrorMessage
        {
            get => titleErrorMessage;
            set
            {
                if (string.Equals(titleErrorMessage, value, StringComparison.Ordinal)) return;
                titleErrorMessage = value;
                RaisePropertyChanged(() => TitleErrorMessage);
            }
        }

        private string firstNameErrorMessage;
        public string FirstNameErrorMessage
        {
            get => firstNameErrorMessage;
            set
            {
                if (string.Equals(firstNameErrorMessage, value, StringComparison.Ordinal)) return;
                firstNameErrorMessage = value;
                RaisePropertyChanged(() => FirstNameErrorMessage);
            }
        }

        private string sureNameErrorMessage;
        public string SureNameErrorMessage
        {
            get => sureNameErrorMessage;
            set
            {
                if (string.Equals(sureNameErrorMessage, value, StringComparison.Ordinal)) return;
                sureNameErrorMessage = value;
                RaisePropertyChanged(() => SureNameErrorMessage);
            }
        }

        private string dOBErrorMessage;
        public string DOBErrorMessage
        {
            get => dOBErrorMessage;
            set
            {
                if (string.Equals(dOBErrorMessage, value, StringComparison.Ordinal)) return;
                dOBErrorMessage = value;
                RaisePropertyChanged(() => DOBErrorMessage);
            }
        }

        private string coverStartDateErrorMessage;
        public string CoverStartDateErrorMessage
        {
            get => coverStartDateErrorMessage;
            set
            {
                if (string.Equals(coverStartDateErrorMessage, value, StringComparison.Ordinal)) return;
                coverStartDateErrorMessage = value;
                RaisePropertyChanged(() => CoverStartDateErrorMessage);
            }
        }

        /// <summary>
        /// Recomputed on every read, as two months after the current local time.
        /// </summary>
        public DateTime MaxEffectDate => DateTime.Now.AddMonths(2);

        #endregion Getter Setters

        public override void Prepare((AddPeopleHelper AddPeopleHelper, string PersonUUID) parameter)
        {
            AddPeopleHelper = parameter.AddPeopleHelper;
            if (AddPeopleHelper.AddPersonRules != null)
                MinDOB = AddPeopleHelper.AddPersonRules.MinimumNewbornBirthdate;
            ListOfPerson = AddPeopleHelper.ListOfPerson;

            // Given a UUID, the screen edits that existing list entry. First throws if no entry
            // matches.
            if (!(parameter.PersonUUID is null))
            {
                UUID = parameter.PersonUUID;
                NewPerson = ListOfPerson.Where(l => l.ViewModelUUID == UUID).First();
            }
            else if (ListOfPerson.Any(l => l.ViewModelUUID == UUID))
            {
                // Reached without a passed UUID, using the freshly generated UUID, in case the
                // list already holds an entry under it.
                NewPerson = ListOfPerson.Where(l => l.ViewModelUUID == UUID).First();
            }
            else
            {
                // Otherwise a new newborn person is created from the helper's rules. It is not
                // added to the list until Next passes validation.
                NewPerson = new AddMembershipPeoplePerson(AddPeopleType.NewbornChild, AddPeopleHelper.AddPersonRules);
            }

            // A person who already has a birth date starts with the flag false, so the first
            // DOBValueChanged call after opening leaves their saved cover start date alone.
            if (NewPerson.BirthDate is null) 
            {
                ShouldModifyEffectiveDate = true;
            }
        }

        /// <summary>
        /// Titles and Relationships are only filled by LoadData, so the picker setup below must run
        /// after the data call completes.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            await DataCall(LoadData);

            // The pickers show only the descriptions. The full Title and Relationship lists are
            // stored alongside them, presumably so a picked name can be matched back to its
            // record.
            NewPerson.SelectableTitles = Titles.Select(i =>
                      new SelectableItem
                      {
                          Name = i.Description
                      } as ISelectableItem).ToList();
            NewPerson.AllTitles = Titles;

            NewPerson.SelectableRelationships = Relationships.Select(i =>
                     new SelectableItem
                     {
                         Name = i.Description
                     } as ISelectableItem).ToList();

            NewPerson.AllRelationships = Relationships;
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            Titles = await DataCall(ct => DataService.GetTitles(ct));
            var allRelationships = await DataCall(ct => DataService.GetRelationships(ct));
            // Only relationships of type Child are kept, so the picker never offers other kinds of
            // relationship for a newborn.
            Relationships = allRelationships.Where(r => r.RelationshipType == RelationshipType.Child)
                                            .ToList();
        }

        /// <summary>
        /// A failed validation returns at once. The list is not changed and no navigation happens.
        /// </summary>
        private async Task Next()
        {
            if (Validate() is false) return;

            // When the person came from the list in Prepare, NewPerson is that same object, so
            // edits are already in the list and only GivenName is copied.
            if (ListOfPerson.Any(l => l.ViewModelUUID == UUID))
            {
                var person = ListOfPerson.Where(l => l.ViewModelUUID == UUID).First();
                person.GivenName = NewPerson.GivenName;
            }
            else
            {
                // A new person gets this screen's UUID before being added, so the Medicare screen
                // can find it by the UUID passed below.
                NewPerson.ViewModelUUID = UUID;
                ListOfPerson.Add(NewPerson);
            }

            // HaveMedicare is tested with "is true", so both false and null skip the Medicare
            // screen and go to the summary.
            if (NewPerson.HaveMedicare is true)
            {
                await _navigationService.Navigate<MedicareDetailsViewModel, (AddPeopleHelper, string)>((AddPeopleHelper, UUID));
            }
            else
            {
                await _navigationService.Navigate<SummaryOfNewPersonViewModel, AddPeopleHelper>(AddPeopleHelper);
            }
        }

        private async Task ExitTapped()
        {
            // Closes this screen without changing the list. A new person is only added in Next.
            await _navigationService.Close(this);
        }

        /// <summary>
        /// Each check sets or clears its own message, so one call refreshes every field's error and
        /// returns false if any check failed.
        /// </summary>
        private bool Validate()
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

            if (NewPerson.BirthDate is null)
            {
                isValid = false;
                DOBErrorMessage = Resources.Required;
            }
            else
            {
                DOBErrorMessage = string.Empty;
            }

            if (NewPerson.EffectiveDate is null)
            {
                isValid = false;
                CoverStartDateErrorMessage = Resources.Required;
            }
            else
            {
                CoverStartDateErrorMessage = string.Empty;
            }

            // This runs after the required check and overwrites its message. For example, a birth
            // date of 10 March with cover starting 1 March fails with the "prior to their
            // birthdate" message.
            if (NewPerson.EffectiveDate is not null && NewPerson.BirthDate is not null &&
                    NewPerson.EffectiveDate < NewPerson.BirthDate)
            {
                isValid = false;
                CoverStartDateErrorMessage = Resources.CoverStartDateCannotBePriorToTheirBirthdate;
            }

            return isValid;
        }

        /// <summary>
        /// The value must be in dd/MM/yyyy form. ParseExact throws FormatException otherwise, so
        /// "05/03/2024" sets the effective date to 5 March 2024.
        /// </summary>
        public void DOBValueChanged(string value)
        {
            if (ShouldModifyEffectiveDate)
            {
                NewPerson.EffectiveDate = DateTime.ParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            // The flag is always true after the first call. For a person loaded with a birth date,
            // only the first change is skipped and every later change copies the date.
            ShouldModifyEffectiveDate = true;
        }
    }
}
