/*
 * Shows the communication preferences of one covered person on a membership and opens an editor
 * for each preference group. Initialize loads the membership, picks a person and fetches that
 * person's preferences. Changing SelectedPerson, through the picker or UpdateMemberOnWeb, fetches
 * them again. Each update command logs an analytics event, then navigates to an editor with the
 * person's id and current preferences, and stores the preferences it returns. The member picker is
 * offered only when the membership has several covered people and AuthorizationHelper allows
 * switching.
 */
using System;
using MvvmCross.Navigation;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class CommsPrefsViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private CommsPrefs commsPrefs;
        private Models.Membership membership;
        private Person selectedPerson;

        /// <summary>
        /// The signed-in person's id, read in Initialize for the synchronous CanShowMemberSelection.
        /// </summary>
        private int LoggedInPersonId { get; set; }

        public CommsPrefsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.MembershipCommsPrefs;
        public override string ScreenName => "member_comms_prefs";
        public override string Subtitle => Resources.MembershipCommsPrefs;

        public CommsPrefs CommsPrefs
        {
            get { return commsPrefs; }
            private set
            {
                if (Object.Equals(commsPrefs, value))
                {
                    return;
                }

                commsPrefs = value;
                RaisePropertyChanged(nameof(CommsPrefs));
            }
        }

        public Models.Membership Membership
        {
            get { return membership; }
            private set
            {
                if (Object.Equals(membership, value))
                {
                    return;
                }

                membership = value;
                // Each command getter builds a new instance, so raising these names makes bindings
                // fetch commands that see the new membership.
                RaisePropertyChanged(nameof(UpdateMemberOnWebCommand));
                RaisePropertyChanged(nameof(MemberSelectionCommand));
                RaisePropertyChanged(nameof(Membership));
            }
        }

        public Models.Person SelectedPerson
        {
            get { return selectedPerson; }
            private set
            {
                if (Object.Equals(selectedPerson, value))
                {
                    return;
                }
                selectedPerson = value;
                // Runs after the field is stored, so the fetch in GetCommPrefsData uses the new
                // person's id.
                OnSelectedPersonChanged();
                RaisePropertyChanged(nameof(SelectedPerson));
            }
        }

        /// <summary>
        /// Each of these command getters returns a new command on every read.
        /// </summary>
        public IMvxAsyncCommand UpdateServiceCoverCommand
            => new MvxAsyncCommand(UpdateServiceCover);

        public IMvxAsyncCommand UpdatePromosOffersCommand
            => new MvxAsyncCommand(UpdatePromosOffers);

        public IMvxAsyncCommand UpdateResearchSurveyCommand
            => new MvxAsyncCommand(UpdateResearchSurvey);

        public IMvxCommand<int> UpdateMemberOnWebCommand
            => new MvxCommand<int>(UpdateMemberOnWeb);

        /// <summary>
        /// CanShowMemberSelection gates this command; it reads LoggedInPersonId, which stays 0
        /// until Initialize sets it.
        /// </summary>
        public IMvxAsyncCommand MemberSelectionCommand
            => new MvxAsyncCommand(ShowMemberSelection, CanShowMemberSelection);

        public override async Task Initialize()
        {
            await base.Initialize();

            if (IsAuthenticated == true)
            {
                Membership = await DataCall(DataService.GetMembership);
                // Example: with covered people 5 and 7 and a stored id of 7, person 7 is selected.
                // People marked NotCovered are filtered out first, so a stored id that belongs to
                // one of them falls back to the first covered person.
                var personId = LoggedInPersonId = await UserSettings.GetPersonId();
                var otherPeople = Membership?.People?.Where(p => !p.NotCovered).ToList();
                // Falls back to the first covered person when the stored id is not among them; a
                // missing membership or people list leaves no person to pick.
                var person = otherPeople?.Find(p => p.PersonId == personId) ?? otherPeople?.FirstOrDefault();
                if (person != null)
                {
                    SelectedPerson = person;
                }

                // Runs even when no person was picked; GetCommPrefsData then does nothing.
                await GetCommPrefsData();
            }
            else
            {
                // Without a signed-in user both are cleared, and CanShowMemberSelection then
                // reports false.
                Membership = null;
                SelectedPerson = null;
            }

            MemberSelectionCommand.RaiseCanExecuteChanged();
        }

        public void OnSelectedPersonChanged()
        {
            // The returned task is not awaited, so the SelectedPerson setter returns before the
            // preferences arrive.
            GetCommPrefsData();
        }

        /// <summary>
        /// Looks the id up among all people, covered or not, and ignores ids that match nobody.
        /// </summary>
        void UpdateMemberOnWeb(int personId)
        {
            var person = Membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            if (person != null)
            {
                SelectedPerson = person;
            }
        }

        async Task GetCommPrefsData()
        {
            if (SelectedPerson == null)
            {
                return;
            }

            // OnGetDataSuccess receives the loaded preferences and assigns them to CommsPrefs,
            // raising its change notification.
            await DataCall(ct => DataService.GetCommsPrefs(SelectedPerson.PersonId, ct), OnGetDataSuccess);
        }

        Task OnGetDataSuccess(CommsPrefs commsPrefs)
        {
            CommsPrefs = commsPrefs;
            return Task.CompletedTask;
        }

        async Task UpdateServiceCover()
        {
            _analyticsService.LogEvent("member_commsprefs_servicecover_tapped");
            await Update<UpdateServiceCoverCommsPrefs>();
        }

        async Task UpdatePromosOffers()
        {
            _analyticsService.LogEvent("member_commsprefs_promosoffers_tapped");
            await Update<UpdatePromosOffersCommsPrefs>();
        }

        async Task UpdateResearchSurvey()
        {
            _analyticsService.LogEvent("member_commsprefs_researchsurveys_tapped");
            await Update<UpdateResearchSurveyCommsPrefs>();
        }

        /// <summary>
        /// Requires SelectedPerson to be set, since its id goes into the model. The editor gets the
        /// current CommsPrefs and returns its own result; a null result leaves the shown
        /// preferences unchanged.
        /// </summary>
        async Task Update<TViewModel>() where TViewModel : IMvxViewModel<UpdatePersonCommsPrefsModel, CommsPrefs>
        {
            var model = new UpdatePersonCommsPrefsModel { PersonId = SelectedPerson.PersonId, CommsPrefs = CommsPrefs };
            var updatedCommsPrefs =
                await _navigationService.Navigate<TViewModel, UpdatePersonCommsPrefsModel, CommsPrefs>(model);
            if (updatedCommsPrefs != null)
            {
                CommsPrefs = updatedCommsPrefs;
            }
        }

        async Task ShowMemberSelection()
        {
            // With one covered person or none there is nothing to choose, so the method returns
            // without navigating.
            if (Membership?.HasMultipleCoveredPeople == true)
            {
                // Only covered people are offered, with the current person passed as the selected
                // item.
                var items = Membership.People
                    .Where(p => !p.NotCovered)
                    .OfType<ISelectableItem>()
                    .ToList();

                var memberSelection = await _navigationService.Navigate<ItemSelectionViewModel, ItemSelectionModel, ISelectableItem>(new ItemSelectionModel
                {
                    Items = items,
                    SelectedItem = SelectedPerson
                });

                if (memberSelection != null)
                {
                    // The result is read as a Person; assigning it starts a new preferences fetch
                    // through the SelectedPerson setter.
                    SelectedPerson = memberSelection as Person;
                }
            }
        }

        /// <summary>
        /// Both conditions must hold: there are several covered people, and
        /// AuthorizationHelper.CanSwitchMembers approves the signed-in person id with the people
        /// list and the user's authority flag.
        /// </summary>
        private bool CanShowMemberSelection() =>
            Membership?.HasMultipleCoveredPeople == true &&
            AuthorizationHelper.CanSwitchMembers(LoggedInPersonId, Membership.People, UserSettings.HasAuthority);
    }
}
