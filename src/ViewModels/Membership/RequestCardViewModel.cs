/*
 * First step of the card-ordering flow. Initialize loads the addresses and the membership, clears
 * every person's card request flag and picks a postal address. Next reads RequestCard on those
 * same person objects to gather the ticked people. It passes them with the address to the summary
 * screen, or sets an error text when none are ticked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
	/// <summary>
	/// Request card view model.
	/// </summary>
	public class RequestCardViewModel : BaseViewModel
	{
		#region Backing Fields

		readonly IMvxNavigationService _navigationService;
		readonly IAnalyticsService _analyticsService;

		IList<Person> people;
		Address postalAddress;

		#endregion
		#region Constructors

		public RequestCardViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
			_navigationService = bvmConstructor.NavigationService;
			_analyticsService = bvmConstructor.AnalyticsService;
		}

		#endregion
        #region Properties

        public override string Title => Resources.OrderMembershipCard;

		public override string Subtitle => Resources.Members;

		public override string ScreenName => "order_membership_card_start";

		public override string BackButtonText => Resources.Back;

		public IList<Person> People
		{
			get => people;
			private set
			{
				if (Equals(people, value))
				{
					return;
				}

				people = value;
				RaisePropertyChanged(() => People);
			}
		}

		public Address PostalAddress
		{
			get => postalAddress;
			private set
			{
				if (Equals(postalAddress, value))
				{
					return;
				}

				postalAddress = value;
				RaisePropertyChanged(() => PostalAddress);
			}
		}

		public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

		#endregion
		#region Overrides

		public override async Task Initialize()
		{
			await base.Initialize();

			IsBusy = true;
			await DataCall(LoadData);
		}

		async Task LoadData(CancellationToken cancellationToken)
		{
			var addresses = await DataService.GetAddresses(cancellationToken);
			var membership = await DataService.GetMembership(cancellationToken);

			People = membership?.People;
			// Flags are reset so the selection starts empty, including when this screen is opened
			// again from the success screen.
			if (People != null)
			{
				foreach (var person in People)
				{
					person.RequestCard = false;
				}
			}

			// Prefers the first postal address, falls back to the first address of any type, and
			// is null when there are no addresses.
			PostalAddress =
			  addresses.FirstOrDefault(a => a.Type == AddressType.Postal) ??
			  addresses.FirstOrDefault();
		}

		async Task Next()
		{
			// Example: with three members and two ticked, the event logs members_added as 2 and
			// the summary receives those two people.
			var peopleSelected = People.Where(p => p.RequestCard).ToList();
			if (peopleSelected.Any())
			{
				_analyticsService.LogEvent("members_added_to_card", new Dictionary<string, object> { { "members_added", peopleSelected.Count } });

				await _navigationService.Navigate<RequestCardSummaryViewModel, RequestCardsModel>(new RequestCardsModel
				{
					People = peopleSelected,
					PostalAddress = PostalAddress
				});
			}
			else
			{
				// When nothing is ticked, no navigation happens and the error text is shown
				// instead.
				ErrorText = Resources.PleaseSelectAnOption;
			}
		}

		#endregion
	}
}
