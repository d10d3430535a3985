/*
 * Shows a short list of the selected member's claims on a widget and opens claim, claim-list,
 * add-claim and help screens. Initialize and Refresh both read the stored person id and resolve it
 * against the membership into SelectedPerson. They then load the first three claims into the
 * Claims collection. Refresh alone skips that load when the selected person is private. GetClaims
 * sets IsEmpty on each load, and the commands only navigate or open the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels.AddClaim;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Widgets
{
    public class ClaimsWidgetViewModel : BaseWidgetViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private Person selectedPerson;
        private bool isEmpty;

        /// <summary>
        /// A plain field rather than a notifying property, so a later change to it raises no
        /// PropertyChanged.
        /// </summary>
        public bool HelpVisible = true;

        private ObservableRangeCollection<Claim> claims =
            new ObservableRangeCollection<Claim>();

        public ClaimsWidgetViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.Claims;

        public ObservableRangeCollection<Claim> Claims
        {
            get => claims;
            private set
            {
                // Raises the change only when a different collection instance is set. Clearing or
                // adding items goes through the collection's own notifications instead.
                if (Equals(claims, value))
                    return;

                claims = value;
                RaisePropertyChanged(() => Claims);
            }
        }

        public Person SelectedPerson
        {
            get => selectedPerson;
            private set
            {
                if (Equals(selectedPerson, value))
                {
                    return;
                }

                selectedPerson = value;
                RaisePropertyChanged(() => SelectedPerson);
            }
        }

        public bool IsEmpty
        {
            get => isEmpty;
            private set
            {
                if (isEmpty == value)
                {
                    return;
                }

                isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        /// <summary>
        /// Expression-bodied, so each read of a command property builds a new command instance.
        /// </summary>
        public IMvxAsyncCommand<Claim> ViewClaimCommand =>
            new MvxAsyncCommand<Claim>(ViewClaim);

        public IMvxAsyncCommand OpenClaimsHelpCommand =>
            new MvxAsyncCommand(OpenClaimsHelp);

        public IMvxAsyncCommand OpenAddClaimCommand =>
            new MvxAsyncCommand(OpenAddClaim);

        public IMvxAsyncCommand OpenClaimsCommand =>
            new MvxAsyncCommand(OpenClaims);

        public override async Task Initialize()
        {
            var selectedPersonId = await UserSettings.GetPersonId();
            await UpdateSelectedPerson(selectedPersonId);
            var pending = await GetClaims(selectedPersonId);
            Claims.AddRange(pending);

            // The base initialization runs only after the person and claims are loaded.
            await base.Initialize();
        }

        public override async Task Refresh()
        {
            // Cleared first so claims of a previously selected person are not left showing while
            // the new ones load.
            Claims.Clear();

            var selectedPersonId = await UserSettings.GetPersonId();
            await UpdateSelectedPerson(selectedPersonId);

            // A null SelectedPerson counts as not private, so claims are still fetched. For a
            // private person the list stays empty after the clear above.
            if (!(SelectedPerson?.IsPrivate ?? false))
            {
                var pending = await GetClaims(selectedPersonId);
                Claims.AddRange(pending);
            }

            await base.Refresh();
        }

        private async Task UpdateSelectedPerson(int selectedPersonId)
        {
            var membership = await DataCall(DataService.GetMembership);
            // Gives null when the membership, its People list or a person with that id is missing.
            // SelectedPerson is then set to null.
            var person = membership?.People?.FirstOrDefault(p => p.PersonId == selectedPersonId);
            if (person != null)
            {
                SelectedPerson = person;
            }
            else
            {
                SelectedPerson = null;
            }
        }

        private async Task<IList<Claim>> GetClaims(int selectedPersonId)
        {
            // Reset to false before the request so the empty state is hidden while loading.
            IsEmpty = false;
            // Asks for page 1 with pageSize 3, so at most three claims are shown. The second tuple
            // element is discarded.
            var (claims, _) = await DataCall(ct => DataService.GetClaims(
                new ClaimSearchParams
                {
                    pageNumber = 1,
                    pageSize = 3,
                    personId = selectedPersonId
                }, ct));

            // Empty only when no claims came back and AlertText is blank. For example, zero claims
            // with an alert message leaves IsEmpty false.
            IsEmpty = claims.Count == 0 && string.IsNullOrWhiteSpace(AlertText);

            return claims;
        }


        async Task ViewClaim(Claim claim)
        {
            if (claim == null)
                return;

            // The false value is passed to ClaimViewModel along with the claim as a tuple
            // parameter.
            await _navigationService.Navigate<ClaimViewModel, (Claim, bool)>((claim, false));
        }

        async Task OpenClaimsHelp()
        {
            // A blank or whitespace HelpUrl falls back to the in-app help screen, passing true.
            // Otherwise the URL opens in the browser.
            if (string.IsNullOrWhiteSpace(GlobalSettings.HelpUrl))
            {
                await _navigationService.Navigate<HelpViewModel, bool>(true);
            }
            else
            {
                await Browser.OpenAsync(GlobalSettings.HelpUrl);
            }
        }

        async Task OpenAddClaim()
        {
            await _navigationService.Navigate<IntroViewModel>();
        }

        async Task OpenClaims()
        {
            await _navigationService.Navigate<ClaimsViewModel>();
        }
    }
}
