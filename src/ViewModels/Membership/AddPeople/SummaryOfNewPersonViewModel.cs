/*
 * Shows the people collected so far in an add-people flow and lets the user edit, remove or add
 * people before moving on to review. Prepare stores the AddPeopleHelper it receives, takes the
 * helper's ListOfPerson for display and calls ClearData on each person. Every navigation command
 * then passes that same helper instance on, so Prepare must run before any command is used. Edit
 * opens the detail screen matching each person's AddPeopleType and identifies the person by
 * ViewModelUUID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.AddPeople
{
    public class SummaryOfNewPersonViewModel : BaseViewModel<AddPeopleHelper>
    {
        IList<AddMembershipPeoplePerson> listOfPerson;
        AddPeopleHelper _addPeopleHelper;
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        public override string Title => Resources.AddPeople;
        public override string Subtitle => Resources.SummaryOfNewPeople;

        public override bool CanAccess => false;

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        public IMvxAsyncCommand ExitCommand => new MvxAsyncCommand(ExitTapped);
        public IMvxAsyncCommand AddPeopleCommand => new MvxAsyncCommand(AddPeople);
        public IMvxAsyncCommand<AddMembershipPeoplePerson> EditCommand => new MvxAsyncCommand<AddMembershipPeoplePerson>(Edit);
        public IMvxAsyncCommand<AddMembershipPeoplePerson> DeleteCommand => new MvxAsyncCommand<AddMembershipPeoplePerson>(Delete);

        public IList<AddMembershipPeoplePerson> ListOfPerson
        {
            get => listOfPerson;
            private set
            {
                // Assigning a list equal to the one already held raises no notification.
                if (Equals(listOfPerson, value))
                {
                    return;
                }
                listOfPerson = value;
                RaisePropertyChanged(nameof(ListOfPerson));
            }
        }
        public SummaryOfNewPersonViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            NextButtonText = "Review cover";
        }

        async Task Next()
        {
            await _navigationService.Navigate<AddPeopleReviewViewModel, AddPeopleHelper>(_addPeopleHelper);
        }

        async Task Edit(AddMembershipPeoplePerson person)
        {
            // Only newborn child, dependant and spouse or partner are handled; any other type
            // leaves the user on this screen.
            switch (person.AddPeopleType)
            {
                case AddPeopleType.NewbornChild:
                    await _navigationService.Navigate<NewBornDetailViewModel, (AddPeopleHelper, string)>((_addPeopleHelper, person.ViewModelUUID));
                    break;
                case AddPeopleType.Dependant:
                    await _navigationService.Navigate<DependantDetailViewModel, (AddPeopleHelper, string)>((_addPeopleHelper, person.ViewModelUUID));
                    break;
                case AddPeopleType.SpouseOrPartner:
                    await _navigationService.Navigate<SpousePartnerViewModel, (AddPeopleHelper, string)>((_addPeopleHelper, person.ViewModelUUID));
                    break;
                default:
                    break;
            }
        }

        async Task Delete(AddMembershipPeoplePerson person)
        {
            // Removes the person from the list object itself; the property keeps the same
            // reference, so its setter raises no change notification here.
            ListOfPerson.Remove(person);
            await Task.CompletedTask;
        }

        async Task AddPeople()
        {
            // Starts another person through the relationship question screen, passing true
            // alongside the helper.
            await _navigationService.Navigate<RelationshipQuestionViewModel, (AddPeopleHelper, bool)>((_addPeopleHelper, true));
        }

        async Task ExitTapped()
        {
            await _navigationService.Close(this);
        }

        public override void Prepare(AddPeopleHelper parameter)
        {
            _addPeopleHelper = parameter;
            ListOfPerson = _addPeopleHelper.ListOfPerson;
            // A null list from the helper is shown as null and skips the ClearData pass.
            if (ListOfPerson != null)
            {
                foreach (var item in ListOfPerson)
                {
                    item.ClearData();
                }
            }
        }
    }
}
